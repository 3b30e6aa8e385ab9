/*
 * Five settable DoubleColor properties, one for each home-screen area, whose snake_case names
 * match the keys of company.json's custom_colors object.
 */
using RalsaNexBusiness.Utils;

namespace RalsaNexBusiness.Domain
{
    /// <summary>
    /// The home screen's colours (company.json custom_colors).
    /// </summary>
    public class CustomColors
    {
        public CustomColors()
        {
        }

        public DoubleColor welcome_color { get; set; }

        public DoubleColor refill_color { get; set; }

        public DoubleColor connect_color { get; set; }

        public DoubleColor info_color { get; set; }

        public DoubleColor reminders_color { get; set; }
    }
}
