// Stand-in for a namespace that BrowserSearchAreaRenderer imports and takes no type from; no library here holds it.
namespace WinAppTest { static class Namespace { } }
