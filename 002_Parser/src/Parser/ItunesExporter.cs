/*
 * Hands a task to an ItunesExporterThread for export to iTunes, through one lazily created shared
 * instance.
 */
using System;
using Parser.Tasks;

namespace Parser
{
    public class ItunesExporter
    {
        #region Singleton
        private static ItunesExporter _instance;
        private static object syncRoot = new Object();

        private ItunesExporter()
        {
        }

        public static ItunesExporter Instance
        {
            get
            {
                // This is double-checked locking: the second null test inside the lock keeps two
                // threads from both creating an instance.
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new ItunesExporter();
                        }
                    }
                }

                return _instance;
            }
        }
        #endregion

        public void ExportToiTunes(Task task)
        {
            // Each call builds a new exporter object and starts it without waiting for the export
            // to finish.
            ItunesExporterThread iet = new ItunesExporterThread(task);
            iet.StartExportingAsync();
        }
    }
}
