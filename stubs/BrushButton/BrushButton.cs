// Stand-in for BrushButton: Matrix imports this namespace without using a type of it.
namespace BrushButton { internal static class Namespace { } }
