/*
 * Holds a color as red, green and blue doubles, with int views scaled by 255. Reading an int
 * rounds the channel times 255, and writing one divides by 255. For example, red 0.5 gives 127.5,
 * which Math.Round takes to the even value 128, and setting GreenInt to 51 stores 0.2.
 */
namespace RalsaNexBusiness.Utils {
    public class DoubleColor
    {
        public DoubleColor()
        {
        }
        public double red { get; set; }

        public double green { get; set; }

        public double blue { get; set; }

        public int RedInt
        {
            get {
                return DoubleToInt(red);
            }
            set {
                red = IntToDouble(value);
            }
        }
        
        public int GreenInt
        {
            get {
                return DoubleToInt(green);
            }
            set {
                green = IntToDouble(value);
            }
        }
        
        public int BlueInt
        {
            get {
                return DoubleToInt(blue);
            }
            set {
                blue = IntToDouble(value);
            }
        }

        static int DoubleToInt(double val) {
            // No clamping is done, so a channel of 1.2 reads as 306.
            return (int) System.Math.Round(val * MAX_COLOR_INT_VALUE);
        }

        static double IntToDouble(int val) {
            return val / (double) MAX_COLOR_INT_VALUE;
        }

        public const int MAX_COLOR_INT_VALUE = 255;
    }
}
