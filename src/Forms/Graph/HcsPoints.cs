/*
 * Carries one plotted point: X and Y coordinates, the raw device value, and an error number that
 * is zero unless given.
 */
namespace DormeVex.Forms.Graph
{
    public class HcsPoints
    {
        public float X;
        public float Y;
        public float DeviceValue;
        public int ErrorNumber;

        public HcsPoints(float x, float deviceValue)
        {
            // Y is copied from the device value, so this point plots at its unscaled reading.
            X = x;
            Y = deviceValue;
            DeviceValue = deviceValue;
            ErrorNumber = 0;
        }

        public HcsPoints(float x, float y, float deviceValue)
        {
            X = x;
            Y = y;
            DeviceValue = deviceValue;
            ErrorNumber = 0;
        }

        public HcsPoints(float x, float y, float deviceValue, int errorNumber)
        {
            X = x;
            Y = y;
            DeviceValue = deviceValue;
            ErrorNumber = errorNumber;
        }
    }
}
