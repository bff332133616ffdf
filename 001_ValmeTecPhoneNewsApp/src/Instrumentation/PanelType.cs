/*
 * Lists the panel kinds; TopicSearch reports itself as TopicsSearch, as text.
 */
namespace ValmeTec.Phone.NewsApp.Instrumentation
{
    enum PanelType
    {
        Topics,
        TopicsSearch,
        Videos
    }
}
