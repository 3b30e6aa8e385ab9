/*
 * Holds one social link row: drawable and string resource ids for its icon and label, plus the URL
 * the row opens.
 */
namespace AldeNix.PocketConnect
{
    public class SocialMediaItem
    {
        public SocialMediaItem(int imageId, int textId, string link)
        {
            ImageId = imageId;
            TextId = textId;
            Link = link;
        }

        public int ImageId { get; set; }
        public int TextId { get; set; }
        public string Link { get; set; }
    }
}
