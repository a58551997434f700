/*
 * Three web search engines, numbered 0 to 2 in declaration order.
 */
namespace Matrix.Shared.Enums
{
    public enum SearchEngineEnum
    {
        Google,
        Bing,
        Yahoo
    }
}
