/*
 * Carries a comment, its sender's nickname and a site name defaulting to "youtubelive".
 */
namespace CommentViewer.Plugin
{
    class Data
    {
        public object Comment { get; internal set; }
        public string Nickname { get; internal set; }
        public object SiteName { get; internal set; } = "youtubelive";
    }
}
