// Stand-in for the UWP host API (Windows.Foundation): points, sizes and rectangles, and the metadata query.
namespace Windows.Foundation
{
    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X, Y;
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width, Height;
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X, Y, Width, Height;
    }

    public enum PropertyType { Empty = 0, UInt8 = 1, Int16 = 2, UInt16 = 3, Int32 = 4, UInt32 = 5, Int64 = 6, UInt64 = 7, Single = 8, Double = 9 }
}

namespace Windows.Foundation.Metadata
{
    public static class ApiInformation
    {
        // The contracts of a desktop UWP device are present; the full-trust launcher stand-in starts the console.
        public static bool IsApiContractPresent(string contractName, ushort majorVersion, ushort minorVersion) => true;
    }
}
