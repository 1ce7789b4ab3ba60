using System.Xml;
using Parser.Parsers.Base;
using Parser.Tasks.Config;

namespace Parser.Tasks
{
    /// <summary>
    /// Creates the task that fits a url and a configuration
    /// </summary>
    public static class TaskFactory
    {
        /// <summary>
        /// Creates a task again from its saved XML; the element is named after the task's class
        /// </summary>
        public static Task CreateTask(XmlElement e, ParserBase parser, TasksManager tasksManager)
        {
            switch (e.Name)
            {
                case "AudioTask":
                    return new AudioTask(e, parser, tasksManager);
                case "VideoTask":
                    return new VideoTask(e, parser, tasksManager);
                case "PlaylistTask":
                    return new PlaylistTask(e, parser, tasksManager.ParserManager, tasksManager);
                default:
                    return null;
            }
        }

        /// <summary>
        /// A PlaylistTask for a playlist url, an AudioTask for an audio configuration, else a VideoTask
        /// </summary>
        public static Task CreateTask(ParserBase parser, TaskConfig config, ParserManager parserManager, string url, TasksManager tasksManager, string referrer)
        {
            if (parser.IsPlaylist(url))
                return new PlaylistTask(parser, config, url, parserManager, tasksManager);
            if (config is AudioTaskConfig)
                return new AudioTask(parser, config, url, tasksManager, referrer);
            return new VideoTask(parser, config, url, tasksManager, referrer);
        }
    }
}
