/*
 * Downloads the media behind a parsed page into one or more local files, then joins and converts
 * them into a single output file. After Parse picks a VideoLink, InitFiles creates one
 * DownloadFile per video URL followed by one per audio URL. DownloadFile then copies a local file,
 * runs rtmpdump, or runs a resumable HTTP loop that treats all files as one continuous byte range
 * tracked by m_existingData. When there are several files or a conversion is needed, CombineFiles
 * merges video parts, then audio parts, muxes audio with video and converts to the configured
 * format with ffmpeg, shrinking m_Files as it goes. The file list and merge flags are saved
 * through GetData and read back by the XML constructor, so a paused task can resume where it
 * stopped.
 */
using System;
using System.Net;
using System.Threading;
using System.IO;
using System.Text;
using Parser.Parsers.Base;
using Parser.Parsers;
using System.Xml;
using Configuration;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using History;

namespace Parser.Tasks
{
    /// <summary>
    /// Base for tasks whose parse result is a video. Subclasses must build the ffmpeg conversion
    /// arguments, and can override link selection, because the base selection only accepts a single
    /// image link.
    /// </summary>
    public abstract class DownloadTask : Task
    {
        /// <summary>
        /// Value of m_existingData when the current speed sample started. DownloadProgress
        /// subtracts it to get the bytes of each sample and then moves it forward.
        /// </summary>
        long m_startDataForExist;
        /// <summary>
        /// Total bytes already written across all m_Files, counted in list order.
        /// GetWantedIndexAndOffset turns it into a file index and an offset, and the HTTP loop
        /// stops once it reaches TotalFilesSize.
        /// </summary>
        long m_existingData;
        /// <summary>
        /// Links in these formats are never merged, and the base link selection accepts a single
        /// link in one of them.
        /// </summary>
        private string[] m_ImageFormats = new string[] { "jpg", "gif" };

        /// <summary>
        /// Static, so every task writes to the same string and the last one to fail wins. It holds
        /// diagnostic text that is set just before an exception is rethrown.
        /// </summary>
        public static string extraData = "";

        private Object sharedPointsLock = new object();

        /// <summary>
        /// Time of the last playlist fetch. RefreshM3u8Links uses it to space out repeated fetches.
        /// </summary>
        private DateTime prevM3u8Refresh = DateTime.MinValue;

        /// <summary>
        /// Returns the whole ffmpeg argument string that converts originalFile into
        /// convertedFilePath. ConvertToOtherFormat passes it to ffmpeg as is.
        /// </summary>
        public abstract string GetConversionParams(string originalFile, string convertedFilePath);

       /// <summary>
       /// Files to be downloaded from.  if more than one file then after downloading them we need to combine them together in order to have a media file that will play on ipod.
       /// </summary>

       protected List<DownloadFile> m_Files;
        /// <summary>
        /// Chosen by Parse. Its Url list matches the first entries of m_Files index for index, and
        /// its Audio URLs match the entries that follow.
        /// </summary>
        private VideoLink m_chosenVideoLink;

        /// <summary>
        /// Created again on every DownloadFile call. It times the current speed sample.
        /// </summary>
        Stopwatch m_stopWatch;
        /// <summary>
        /// Set by CombineFiles once merging has succeeded. After that, DeletePreviousFiles leaves
        /// the files in m_Files alone.
        /// </summary>
        bool m_OriginalFilesAreDeleted = false;
        Thread m_prevDownloader = null;

        /// <summary>
        /// The ffmpeg process currently merging, muxing or converting. A forced pause during
        /// conversion kills it.
        /// </summary>
        Process m_converterProccess = null;
        /// <summary>
        /// Set only while rtmpdump runs. Pause checks it for null to tell an rtmp download from an
        /// HTTP download.
        /// </summary>
        private Process DownloadProcess = null;
        /// <summary>
        /// Set by Pause just before it kills a process. The merge, mux and convert steps return
        /// false when they find it set and then clear it.
        /// </summary>
        bool m_killed = false;
        /// <summary>
        /// Output path of the last conversion. DeletePreviousFiles removes it if the task is
        /// deleted while converting.
        /// </summary>
        string m_convertedFilePath = "";
        /// <summary>
        /// Percent of the conversion progress bar given to the mux step and to the convert step.
        /// SetProgressShares sets both.
        /// </summary>
        double mergeProgressShare = 100;
        double convertProgressShare = 100;
        /// <summary>
        /// The last three speed samples, each a (bytes, milliseconds) pair. Speed is the ratio of
        /// their sums.
        /// </summary>
        private List<KeyValuePair<long, long>> speedQueue = new List<KeyValuePair<long, long>>();

        public DownloadTask(ParserBase parser, TaskConfig config, string url, TasksManager tasksManager, string referrer)
            :base(parser, config, url, tasksManager, referrer)
        {
            // Starts with no files. Parse fills the list through InitFiles.
            m_Files = new List<DownloadFile>();
        }

        /// <summary>
        /// Restores a saved task. It reads the parse result, the file list and both merge flags,
        /// and infers the flags for older saves that lack them. It then measures the files already
        /// on disk so the download resumes after their bytes.
        /// </summary>
        public DownloadTask(XmlElement t, ParserBase parser, TasksManager tasksManager)
            : base(t, parser, tasksManager)
        {

            // load all files
            #region load results

            if (t.GetElementsByTagName("ParseResult").Count > 0)
                ParseResult = new VideoParseResult((XmlElement)t.GetElementsByTagName("ParseResult")[0]);

            #endregion

            #region load files
            // Only the first DownloadFiles element is read, and each child element becomes one
            // DownloadFile.
            XmlNodeList fileNodes = t.GetElementsByTagName("DownloadFiles");

            m_Files = new List<DownloadFile>();
            if (fileNodes.Count > 0)
            {
                foreach (XmlNode n in ((XmlElement)fileNodes[0]).ChildNodes)
                {
                    m_Files.Add(new DownloadFile((XmlElement)n));
                }
            }
                #endregion

            #region backward compability

            // An absent or false flag falls back to guessing from the file count. For example, a
            // save with exactly two files and no flag is treated as one video plus one audio to
            // mux.
            XmlNodeList xnl = t.GetElementsByTagName("IsMergingVideoAndAudioNeeded");
            if(xnl.Count>0 && bool.Parse(xnl[0].InnerText))
            {
                m_IsMergingVideoAndAudioNeeded = true;
            }
            else
            {
                m_IsMergingVideoAndAudioNeeded = m_Files.Count == 2;
                    
            }


            xnl = t.GetElementsByTagName("IsMergingVideoFilesNeeded");

            if (xnl.Count > 0)
            {
                bool b;

                // Older saves hold a boolean, where true means FFMpegMerge and false means NoNeed.
                // Newer saves hold the enum name, which Enum.Parse reads and which throws on an
                // unknown name.
                if(bool.TryParse(xnl[0].InnerText,out b))
                {
                    
                    if (b)
                        m_IsMergingVideoFilesNeeded = IsMergingVideoFilesNeeded.FFMpegMerge;
                    else
                        m_IsMergingVideoFilesNeeded = IsMergingVideoFilesNeeded.NoNeed;
                    
                }
                else
                {
                    m_IsMergingVideoFilesNeeded = (IsMergingVideoFilesNeeded)Enum.Parse(typeof(IsMergingVideoFilesNeeded), xnl[0].InnerText);
                }
             }
            else
            {
                // With no saved value, more than two files whose first isn't a .jpg means ffmpeg
                // merging. For example, five .mp4 parts give FFMpegMerge and three .jpg files give
                // NoNeed.
                if (m_Files.Count > 2 && !(m_Files[0].DownloadFilePath.ToLower().EndsWith(".jpg")))
                    m_IsMergingVideoFilesNeeded = IsMergingVideoFilesNeeded.FFMpegMerge;
                else
                    m_IsMergingVideoFilesNeeded = IsMergingVideoFilesNeeded.NoNeed;
            }

            #endregion
            
            
            #region Init m_existingData
            // Files missing from disk count as zero bytes. Both counters start equal, so the first
            // speed sample measures only bytes downloaded in this session.
            long totalData = 0;

            foreach (DownloadFile df in m_Files)
            {
                FileInfo fi = new FileInfo(df.DownloadFilePath);
                if(fi.Exists)
                    totalData+=fi.Length;
            }

            m_existingData = totalData;
           m_startDataForExist = totalData;
            #endregion
        }

        /// <summary>
        /// Casts ParseResult to VideoParseResult. A failed cast stores the task URL in extraData
        /// and then rethrows, while a null ParseResult yields null.
        /// </summary>
        internal VideoParseResult VidParseResult
        {
            get
            {
                try
                {
                    return (VideoParseResult)ParseResult;
                }
                catch (Exception ex)
                {
                    DownloadTask.extraData = m_Url;
                    throw ex;
                }
            }
        }
        /// <summary>
        /// Adds up FileSize over all files. Until SetFileSize records real lengths, some of these
        /// are estimates, so the percentage can jump when a real size arrives.
        /// </summary>
        public long TotalFilesSize
        {
            get
            {
                long ret = 0;

            
                for (int i = m_Files.Count - 1; i >= 0; i--)
                {
                    ret += m_Files[i].FileSize;
                }   

                return ret;
            }
        }

        /// <summary>
        /// Media length from the parse result, or 0 when nothing has been parsed.
        /// </summary>
        public override int Length
        {
            get
            {
                if (VidParseResult != null)
                    return VidParseResult.Length;

                return 0;

            }
        }
        /// <summary>
        /// Writes the file list and both merge flags under the base node, using the element names
        /// the XML constructor reads back.
        /// </summary>
        public override XmlElement GetData(XmlDocument doc)
         {
            XmlElement baseNode = base.GetData(doc);


            XmlElement filesNode = doc.CreateElement("DownloadFiles");

            for (int i = 0; i < m_Files.Count; i++)
            {
                filesNode.AppendChild(m_Files[i].GetData(doc));
            }

            baseNode.AppendChild(filesNode);


            XmlElement mergingAudioAndVideoNode = doc.CreateElement("IsMergingVideoAndAudioNeeded");
            mergingAudioAndVideoNode.InnerText = m_IsMergingVideoAndAudioNeeded.ToString();
            baseNode.AppendChild(mergingAudioAndVideoNode);

            XmlElement mergingVideoFilesNode = doc.CreateElement("IsMergingVideoFilesNeeded");
            mergingVideoFilesNode.InnerText = m_IsMergingVideoFilesNeeded.ToString();
            baseNode.AppendChild(mergingVideoFilesNode);
            return baseNode;
        }


        /// <summary>
        /// Parses only while in process and not yet parsed, so a resumed task that already parsed
        /// goes straight to downloading.
        /// </summary>
        protected override void RunTask()
        {
            if (m_TaskStatus == TaskStatus.InProcess && ! m_ParseCompletedSucessfully)
            {
                
                base.RunTask();

            }

            if (m_ParseCompletedSucessfully == true)
            {
                DownloadFile();
            }
        }

       /// <summary>
       /// Runs the base parse, reports recommendations and chooses a link. A result with no links,
       /// or with no acceptable link, fails the task with ParseError. Files restored from a save
       /// are kept only if their count still matches the link's URLs.
       /// </summary>
       protected override bool Parse()
        {
            bool ret = base.Parse();

            if (!ret)
                return false;

            if (VidParseResult.Recommendations != null && VidParseResult.Recommendations.Count > 0)
                OnNewRecommendeds(new NewRecommendedsEventArgs(VidParseResult.Recommendations));

            if (VidParseResult.VideoLinks != null && VidParseResult.VideoLinks.Count > 0)
            {
                m_chosenVideoLink = FindBestVideoLinkAccordingToConfiguration();
            }
            else
            {
                m_TaskStatus = TaskStatus.Failed;
                OnError(new TaskErrorEventArgs(TaskErrors.ParseError));
                return false;
            }

            if (m_chosenVideoLink == null)
            {
                m_TaskStatus = TaskStatus.Failed;
                OnError(new TaskErrorEventArgs(TaskErrors.ParseError));
                return false;
            }
           
            if (m_Files.Count == 0)
                InitFiles();
            else
            {
                // For example, three restored files against a link with two video URLs and one
                // audio URL are kept. Against four URLs they are deleted, recreated, and the byte
                // count restarts at 0.
                int audioCount = 0;
                if (m_chosenVideoLink.Audio != null) audioCount = m_chosenVideoLink.Audio.Url.Count;
                if (audioCount + m_chosenVideoLink.Url.Count != m_Files.Count)
                {
                    DeletePreviousFiles();
                    m_Files.Clear();
                    InitFiles();
                    m_existingData = 0;
                }
            }
            OnParseFinished(new ParsedFinishEventArgs(ParseResult, VidParseResult.Length,m_Config.Format));
                   
           return true;
       }

       /// <summary>
       /// Adds one DownloadFile per video URL and then one per audio URL, and chooses how video
       /// parts will be merged. The order matters because later code treats any index past the
       /// video count as audio.
       /// </summary>
       private void InitFiles()
       {
           // When anything will be merged, muxed or converted, files get random temporary names.
           // Otherwise the single file is named from the title right away.
           bool shouldConvert = m_ConversionNeeded || m_chosenVideoLink.Audio != null || m_chosenVideoLink.Url.Count > 1;


            // Several non-image parts need merging. Non-live .ts segments, or links that ask for
            // it, are joined byte for byte, and everything else goes through the ffmpeg concat
            // demuxer.
            if (m_chosenVideoLink.Url.Count > 1 && !m_ImageFormats.Contains(m_chosenVideoLink.FormatInfo.Format))
            {
                if (!(m_chosenVideoLink.IsLive == true) && (m_chosenVideoLink.Url[0].Contains(".ts") || m_chosenVideoLink.BinaryMerge == true))
                    m_IsMergingVideoFilesNeeded = IsMergingVideoFilesNeeded.BinaryMerge;
                else
                    m_IsMergingVideoFilesNeeded = IsMergingVideoFilesNeeded.FFMpegMerge;
            }
            else
                m_IsMergingVideoFilesNeeded = IsMergingVideoFilesNeeded.NoNeed;



            for (int i = 0; i < m_chosenVideoLink.Url.Count; i++)
            {
                long tSize = 0;
                bool isImage = false;
                #region create download Files


                // The first file starts at size 0, so GetWantedIndexAndOffset picks it first and
                // SetFileSize fills in its size from the response. With under 10 URLs later parts
                // are sized by a request; with 10 or more they get an estimate of 100000 bytes
                // that is corrected later.
                if ( i > 0)
                {

                    if (m_chosenVideoLink.Url.Count < 10)    // for m3u8 it will take to long so we decide it later
                    {
                        tSize = GetUrlSize(m_chosenVideoLink.Url[i], m_chosenVideoLink.Referer);
                        isImage = true;
                    }
                    else
                        tSize = 100000;
                }

                string imageName = null;

                // ImageNames supplies a file name for each index. Missing or empty entries fall
                // back to the usual naming.
                if(m_chosenVideoLink.ImageNames != null && m_chosenVideoLink.ImageNames.Count > i)
                {
                    if (!string.IsNullOrEmpty(m_chosenVideoLink.ImageNames[i]))
                        imageName = m_chosenVideoLink.ImageNames[i];
                }


                // The fourth argument marks the file as video. The third is true only when a size
                // was fetched above.
                m_Files.Add(new DownloadFile(tSize, CreateTempFile(shouldConvert, m_chosenVideoLink.FormatInfo.Format, imageName), isImage, true)); // the temp file


                #endregion
            }

            // Audio files are appended after all video files, and their presence turns on audio
            // and video muxing.
            if (m_chosenVideoLink.Audio != null)
            {
                m_IsMergingVideoAndAudioNeeded = true;

                long firstAudioSize = 0;
                long secondAudioSize = 0;

                for (int i = 0; i < m_chosenVideoLink.Audio.Url.Count; i++)
                {
                    string audioLink = m_chosenVideoLink.Audio.Url[i];

                    long tSize;


                    // Only the first two audio URLs are sized by a request. Later ones reuse the
                    // second size when the first URL is a metadata file, or else the first size.
                    // For example, with [meta, seg1, seg2, seg3], seg2 and seg3 take seg1's size.
                    if (i == 0)
                    {
                        tSize = GetUrlSize(audioLink, m_chosenVideoLink.Audio.Referer);
                        firstAudioSize = tSize;
                    }
                    else if (i == 1)
                    {
                        tSize = GetUrlSize(audioLink);
                        secondAudioSize = tSize;
                    }
                    else if (m_chosenVideoLink.Audio.IsFirstFileIsMetaDataFile)
                        tSize = secondAudioSize;
                    else
                        tSize = firstAudioSize;
                    // GetUrlSize passes on a ContentLength of -1 when the length is unknown, and
                    // 10000 replaces it.
                    if (tSize == -1)
                        tSize = 10000;

                    // The last argument false marks audio. The third argument is true for the two
                    // URLs that were sized by a request.
                    m_Files.Add(new DownloadFile(tSize, CreateTempFile(shouldConvert, m_chosenVideoLink.Audio.FormatInfo.Format), i < 2, false));// the temp file for the audio
                }
                    
                
             }
        }

        /// <summary>
        /// During conversion, and during an rtmp download, only a forced pause acts: it kills the
        /// process, aborts the task thread and marks the task paused. An HTTP download is paused
        /// through the base class, and the download loop sees m_Paused between chunks and exits.
        /// </summary>
        public override void Pause(bool forcePause)
        {
           if (m_Paused == false )
           {
               if (m_TaskStatus == TaskStatus.Converting)
               {
                   if (forcePause == true && m_converterProccess != null)
                   {
                       // Set before Kill so the code waiting on the process takes the exit as a
                       // pause rather than a result.
                       m_killed = true;
                       try
                       {
                           m_converterProccess.Kill();
                       }
                       catch
                       {
                       }
                       m_TaskThread.Abort();
                       base.Pause(forcePause);
                   }
               }
               else
               {

                   if (DownloadProcess != null)
                   {
                       if (forcePause)
                       {
                           m_killed = true;
                           try
                           {
                               DownloadProcess.Kill();
                           }
                           catch
                           {
                           }
                           m_TaskThread.Abort();

                           base.Pause(forcePause);
                       }
                   }
                   else
                   {

                       if (m_prevDownloader != null)
                       {
                           m_prevDownloader.Abort();
                           m_prevDownloader = null;

                       }
                       base.Pause(forcePause);
                   }


               }
               
           }
        }

        /// <summary>
        /// Puts a paused task back into the manager's queue. It stays marked as queued until
        /// DownloadFile is allowed to start it.
        /// </summary>
        public override void Resume()
        {
            if (m_Paused)
            {
                m_IsInQueue = true;
                m_Paused = false;
                FireResumeEvent();
                m_TasksManager.AddTaskToQueue(this);
            }
        }

        /// <summary>
        /// Partial files are removed before the base class deletes the task itself.
        /// </summary>
        protected override void DeleteTask()
        {
            DeletePreviousFiles();

            base.DeleteTask();
        }

        /// <summary>
        /// deletes the previous downloaded files
        /// </summary>
        private void DeletePreviousFiles()
        {
            // The conversion output is removed only if the task is deleted while it is being
            // converted.
            if (m_TaskStatus == TaskStatus.Converting &&  m_convertedFilePath != "")
            {
                try
                {
                    File.Delete(m_convertedFilePath);
                }
                catch{}
            }


            //only delete when not complete
            if (m_TaskStatus != TaskStatus.Complete && !m_OriginalFilesAreDeleted)
            {
                // Each delete is tried on its own, so one locked file doesn't stop the rest from
                // being removed.
                foreach (DownloadFile df in m_Files)
                {
                    try
                    {
                        File.Delete(df.DownloadFilePath);
                    }

                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Finds the video link by url and quality settings.  if not found return null
        /// </summary>
        public virtual VideoLink FindBestVideoLinkAccordingToConfiguration()
        {
            // special case
            if (VidParseResult.VideoLinks.Count == 1 && m_ImageFormats.Contains(VidParseResult.VideoLinks[0].FormatInfo.Format) == true)
            {
                // The base version accepts only a single image link and turns conversion off for
                // it. Any other result returns null, which Parse reports as ParseError.
                m_ConversionNeeded = false;
                return VidParseResult.VideoLinks[0];
            }
            else
                return null;
        }
        /// <summary>
        /// Picks the base name from three sources: an explicit name made valid for the file system,
        /// a random number for temporary files, or the configured prefix plus the title. It then
        /// hands that name and the extension to GetAvailableFileName under the task directory.
        /// </summary>
        private string CreateTempFile(bool isTemp, string extension, string filename = null)
        {

            string downloadedFile = ""; 
            if(filename != null)
            {
                downloadedFile = Configuration.Utils.MakeValidFileName(filename);
            }
            else if (isTemp ==true)
            {
                // Random.Next excludes its upper bound, so the name is a 10-digit number from
                // 1000000000 to 1999999999.
                downloadedFile = rand.Next(1000000000, 2000000000).ToString();
            }
            else
            {
                downloadedFile = Configuration.Utils.MakeValidFileName(Config.Prefix + VidParseResult.Title);
            }


            return Configuration.FileUtils.GetAvailableFileName(Path.Combine(m_Config.Dir, downloadedFile), extension);
        }

        /// <summary>
        /// Chooses the download method from the first URL: a "file:" prefix means a local copy, an
        /// rtmpdump argument string means rtmp, and anything else means HTTP. A missing first URL
        /// fails the task with ParseError.
        /// </summary>
        private void InitDownloader()
        {
            if (m_chosenVideoLink != null && m_chosenVideoLink.Url != null && m_chosenVideoLink.Url.Count != 0 && m_chosenVideoLink.Url[0] != null)
            {
                if (m_chosenVideoLink.Url[0].StartsWith("file:"))
                {
                    CopyFile();
                    return;
                }

                if (m_chosenVideoLink.Url[0].StartsWith("-r \"rtmp://"))
                {
                    DownloadRtmp();
                    return;
                }

                try
                {
                    DownloadRegular();
                }
                catch (Exception ex)
                {
                    // Records the URL and file counts, plus the playlist position of the first
                    // file, before rethrowing.
                    DownloadTask.extraData = "Error in DownloadVideoRegular. Url=" + m_ParseResult.Url +
                        ". UrlsCount=" + m_chosenVideoLink.Url.Count + ". filesCount=" + m_Files.Count;

                    if (m_Files.Count > 0)
                    {
                        if (m_Files[0].m3u8Links != null)
                            DownloadTask.extraData += ". m3u8LinsCount = " + m_Files[0].m3u8Links.Count;

                        DownloadTask.extraData += ". m3u8Index = " + m_Files[0].m3u8Index;
                        DownloadTask.extraData += ". m3u8Offset = " + m_Files[0].m3u8Offset;
                    }
                    throw ex;
                }
                return;
            }

            m_TaskStatus = TaskStatus.Failed;
            OnError(new TaskErrorEventArgs(TaskErrors.ParseError));
        }

        /// <summary>
        /// Runs in two phases. The first downloads unless the task is paused, killed, failed or
        /// already converting. The second combines and finishes the files if nothing stopped the
        /// first. A task that was queued for conversion comes back with Converting status and so
        /// skips straight to the second phase.
        /// </summary>
        private void DownloadFile()
        {

            m_stopWatch = new Stopwatch();

            if (m_Paused == false && !m_killed && m_TaskStatus != TaskStatus.Failed && m_TaskStatus != TaskStatus.Converting)
            {
                m_TaskStatus = TaskStatus.Downloading;


                #region starting the task
                // When the manager won't start another download yet, the task is only marked as
                // queued and returns. Both phases are skipped because the early return comes
                // first.
                if (m_TasksManager.IsAddingTaskToDownloadQueueProblematic(this))
                {
                    m_IsInQueue = true;
                    return;
                }
                else
                {
                    m_IsInQueue = false;

                    OnProgressChanged(new ProgressChangedEventArgs(ProgressState.Downloading, m_PrevPercantage, "", 0));
                    InitDownloader();
                }

                #endregion

            }
            if (m_Paused == false && !m_killed && m_TaskStatus != TaskStatus.Failed)
            {
                bool continueWithConversion = true;
                bool failedOnConversionError = false;


                // Combining is needed when there is more than one file or a format conversion is
                // configured.
                if (ShouldCombineDownloadedFilesToOne())
                {
                    m_TaskStatus = TaskStatus.Converting;
                    m_PrevPercantage = 0;

                    FireConversionStartedEvent();

                    // A true result means the task was placed in the converting queue. Progress 0
                    // is then reported and the task stays Converting for a later run. A false
                    // result means combining runs now, and only a false return from CombineFiles
                    // counts as a conversion error.
                    if (!m_TasksManager.AddTaskToConvertingQueueIfNeeded(this))
                        failedOnConversionError = !(continueWithConversion = CombineFiles());
                    else
                    {
                        continueWithConversion = false;
                        OnProgressChanged(new ProgressChangedEventArgs(ProgressState.Converting, 0, "", 0));

                    }
                }
                
                if(continueWithConversion == true)
                {
                    // MP3 output gets tags and cover art, unless the global configuration is
                    // Limited.
                    if (m_Config.Format == "mp3" && GlobalConfiguration.Instance.Limited == false)
                    {
                        AttachImageToMusicFile(m_Files[0].DownloadFilePath);
                    }



                    // m_Files[0] is taken as the result, because each combining step leaves its
                    // output at index 0.
                    m_resultFilePath = m_Files[0].DownloadFilePath;
                    m_TaskStatus = TaskStatus.Complete;
                    History.History.Instance.AddToHistory(this);

                    OnComplete(new CompleteEventArgs(m_Files[0].DownloadFilePath,1,1));
                }
                else if (failedOnConversionError)
                {
                    m_TaskStatus = TaskStatus.Failed;
                    OnError(new TaskErrorEventArgs(TaskErrors.ConversionError));

                }
           
            }
            else
            {
                // Reached when paused, killed or failed. It clears the kill flag and sends one
                // progress report, which shows the Pause state when paused, if the first file's
                // size is known.
                m_killed = false;

                if (m_Files[0].FileSize > 0)
                {
                    DownloadProgress();
                }
            }
        }

        private bool ShouldCombineDownloadedFilesToOne()
        {
            return m_Files.Count > 1 || m_ConversionNeeded;
        }


        /// <summary>
        /// The first URL is an rtmpdump argument template whose {0} receives the output path. The
        /// process is polled every 200 ms while its stderr lines update the size and the progress.
        /// </summary>
        private void DownloadRtmp()
        {
           DownloadProcess = new Process
               {
                    StartInfo = new ProcessStartInfo
                            {
                                FileName = "rtmpdump.exe",
                                Arguments = string.Format(m_chosenVideoLink.Url[0], m_Files[0].DownloadFilePath),
                                UseShellExecute = false,
                                RedirectStandardOutput = true,
                                RedirectStandardError = true,
                                CreateNoWindow = true,
                            }
                    };

            // Gives ffmpeg-style percentage parsing a known duration, so it doesn't wait for a
            // Duration line.
            totalSeconds = VidParseResult.Length;
        

            DownloadProcess.ErrorDataReceived += new DataReceivedEventHandler(RtmpDump_ErrorDataReceived);

            DownloadProcess.Start();

            DownloadProcess.BeginErrorReadLine();

            while (!DownloadProcess.HasExited)
            {
                Thread.Sleep(200);
            }

            DownloadProcess = null;
            

        }
        /// <summary>
        /// Drops the five-character "file:" prefix. File.Copy throws if the destination already
        /// exists.
        /// </summary>
        private void CopyFile()
        {
            File.Copy(m_chosenVideoLink.Url[0].Substring(5), m_Files[0].DownloadFilePath);
        }
        /// <summary>
        /// Takes the total size from the first "INFO: filesize N" line while the size is still 0.
        /// Each later line whose text before " kB" parses as a number sets the byte count, so
        /// "1536.000 kB" gives 1572864 bytes.
        /// </summary>
        private void RtmpDump_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                if (m_Files[0].FileSize == 0)
                {
                    Match match = Regex.Match(e.Data, @"INFO:\s*filesize\s*(?<size>[0-9\.]*)");

                    if (match.Success)
                    {
                        double size;
                        if (double.TryParse(match.Groups["size"].Value, out size))
                            m_Files[0].FileSize = (long)size;
                    }
                }

                Match match2 = Regex.Match(e.Data, @"(?<size>.*) kB");

                double sizeGot;
                if(match2.Success && double.TryParse(match2.Groups["size"].Value,out sizeGot))
                {
                    m_existingData = (long)(sizeGot * 1024);
                }

                if(m_Files[0].FileSize >0)
                DownloadProgress();
            }
        }
        /// <summary>
        /// Resumable HTTP loop. Each pass turns m_existingData into a file and an offset, appends
        /// to that file from the server at that offset, copies chunks until the stream ends, the
        /// task pauses or the per-request cap is reached, and then corrects the size estimates. It
        /// stops when the byte count reaches a nonzero total, on pause, or when a file can't be
        /// opened.
        /// </summary>
        private void DownloadRegular()
        {
            m_stopWatch.Start();


            #region init vars
            int bufferSize = 50*1024; //50kb
            long bytesPerRequest = long.MaxValue;

            // For an HLS playlist not yet read, the segment links are stored on the first file and
            // every segment is appended to it. Its size is first estimated at 1,000,000 bytes per
            // segment, so 40 segments start at 40,000,000. A resumed task keeps its saved links.
            if (m_chosenVideoLink.Url[0].EndsWith(".m3u8") && m_Files[0].m3u8Links == null)
            {
                m_Files[0].m3u8Links = new List<string>();
                RefreshM3u8Links();

                if (m_Files[0].m3u8Links.Count == 0)
                {
                    m_TaskStatus = TaskStatus.Failed;
                    OnError(new TaskErrorEventArgs(TaskErrors.ParseError));
                    return;
                }

                m_Files[0].FileSize = m_Files[0].m3u8Links.Count * 1000000;


            }
            
            
            
            #endregion

            while (true)
            {
                // A byte count of 0 forces at least one request, even while every size is still 0.
                if (m_existingData == 0 || m_existingData < TotalFilesSize)
                {
                    if (m_Paused)
                        break;

                    // we get a web stream staring from this data (put finish parameter - if the file is to big the server will bloack our ip)
                    int fileIndex;
                    long offset;

                    GetWantedIndexAndOffset(m_existingData, out fileIndex, out offset);


                    FileStream fs = GetFileStream(fileIndex);

                    if (fs == null)
                        break;


                    HttpWebResponse fileDownloadResponse;
                    bool isFatal, isNotFound;

                    // An index past the video URLs points into the audio URLs. For example, with
                    // two video URLs, index 3 uses Audio.Url[1].
                    if (fileIndex >= m_chosenVideoLink.Url.Count && m_IsMergingVideoAndAudioNeeded)
                    {
                        fileDownloadResponse = HttpUtils.GetWebResponse(m_chosenVideoLink.Audio.Url[fileIndex - m_chosenVideoLink.Url.Count],offset, out isFatal,out isNotFound, 
                            m_Parser.Authenticator, m_chosenVideoLink.Referer);
                    }
                    else if (m_Files[0].m3u8Links == null)
                    {
                        fileDownloadResponse = HttpUtils.GetWebResponse(m_chosenVideoLink.Url[fileIndex], offset, out isFatal, out isNotFound,
                              m_Parser.Authenticator, m_chosenVideoLink.Referer);
                    }
                    else
                    {
                         // Playlist downloads ignore fileIndex and offset, and use the segment
                         // index and segment offset stored on the first file instead.
                         fileDownloadResponse = HttpUtils.GetWebResponse(m_Files[0].m3u8Links[m_Files[0].m3u8Index], m_Files[0].m3u8Offset, out isFatal, out isNotFound,
                              m_Parser.Authenticator, m_chosenVideoLink.Referer);
                    }


                    // With no response, two parser sources parse the page again and choose a new
                    // link. A fatal error fails the task. A not-found answer for one source drops
                    // that file, and every other case reports Reconnecting and retries after 5
                    // seconds.
                    if (fileDownloadResponse == null)
                    {
                        fs.Close();
                        if (m_Parser.GetSource() == "YouKu")
                        {
                            m_ParseResult = m_Parser.ParseUrl(new ParseConfig(m_Url, m_Config, null, null, 0, null));
                            m_chosenVideoLink = FindBestVideoLinkAccordingToConfiguration();
                            continue;
                        }
                        else if (m_Parser.GetSource() == "Niconico" && fileIndex > 0)
                        {
                            m_ParseResult = m_Parser.ParseUrl(new ParseConfig(m_Url, m_Config, null, null, 0, null));
                            m_chosenVideoLink = FindBestVideoLinkAccordingToConfiguration();
                            continue;

                        }
                        else if (isFatal)
                        {
                            m_TaskStatus = TaskStatus.Failed;
                            OnProgressChanged(new ProgressChangedEventArgs(ProgressState.Error, m_PrevPercantage, "", TotalFilesSize));
                            OnError(new TaskErrorEventArgs(TaskErrors.ParseError));
                            return;
                        }
                        else if (isNotFound && (m_Files.Count > 0 && m_Parser.GetSource() == "Instagram Photos"))
                        {
                            // The file and its URL are removed together so both lists stay aligned
                            // by index.
                            m_Files.RemoveAt(fileIndex);
                            m_chosenVideoLink.Url.RemoveAt(fileIndex);
                            continue;
                        }
                        else
                        {
                            OnProgressChanged(new ProgressChangedEventArgs(ProgressState.Reconnecting, m_PrevPercantage, "", TotalFilesSize));
                            Thread.Sleep(5000);
                            continue;
                        }
                    }
                    else
                    {
                        // Records the real size from the response the first time one is known.
                        SetFileSize(fileIndex, fileDownloadResponse.ContentLength, offset,m_chosenVideoLink.IsFirstFileIsMetaDataFile);

                        if(m_Files[0].m3u8Links == null)
                        {
                            // With more than two files each request is uncapped. Otherwise the
                            // parser sets the cap from the file size and the media length.
                            if (m_Files.Count > 2)
                                bytesPerRequest = long.MaxValue;
                            else
                                bytesPerRequest = m_Parser.GetBytesPerRequest(m_Files[fileIndex].FileSize, VidParseResult.Length);
                        }

                    }


                    #region Writing the bytes to the filestream


                    // A pause that arrived while waiting for the response closes both streams
                    // before any bytes are read.
                    if (m_Paused)
                    {
                        fileDownloadResponse.Close();
                        fs.Close();
                        break;
                    }

                    Stream streamResponse = fileDownloadResponse.GetResponseStream();
                   
                     
                    long totalBytesWritten = 0;

                    byte[] buffer = new byte[bufferSize];
                    int bytesRead = 0;

                    try
                    {
                        while (true) // we break manually
                        {

                            // The chunk loop ends on pause, when the per-request cap is reached,
                            // or when Read returns 0 at the end of the stream.
                            if (m_Paused || totalBytesWritten >= bytesPerRequest)
                            {
                                break;
                            }

                            bytesRead = Read(bufferSize, streamResponse, buffer);
                            if (bytesRead <= 0)
                            {
                                break;
                            }

                            fs.Write(buffer, 0, bytesRead);

                            // The byte count advances with each chunk, so the next pass asks the
                            // server for the very next byte.
                            m_existingData += bytesRead;

                            totalBytesWritten += bytesRead;

                            DownloadProgress();

                        }
                    }
                    catch (System.Net.WebException)
                    {
                        DownloadProgress();
                    }
                    catch (IOException)
                    {
                        DownloadProgress();
                    }
                    catch(Exception ex)
                    {
                        Core.CoreManager.Instance.AddError(ex.Message, 215);
                        DownloadProgress();
                    }

                    #endregion

                    #region close streams and complete operation or pause it.

                    fileDownloadResponse.Close();
                    fs.Close();

                    // Re-estimates the size as bytes per finished segment times the segment count.
                    // For example, 10,000,000 bytes after segment index 4 with 40 links gives
                    // (10,000,000 / 5) * 40 = 80,000,000.
                    if (m_Files[0].m3u8Links != null)
                    {
                            

                            long downloadedFileSize = new FileInfo(m_Files[fileIndex].DownloadFilePath).Length;
                            m_Files[fileIndex].FileSize = (downloadedFileSize / (m_Files[0].m3u8Index + 1)) * (m_Files[0].m3u8Links.Count);
                        
                        // A read of 0 means the segment finished, so the task moves to the next
                        // segment at offset 0. After the last segment the playlist is fetched
                        // again for new segments. If none came, integer division keeps the
                        // estimate at or below the file length, so the outer test ends the loop
                        // when the byte count equals the file length.
                        if (bytesRead == 0)
                        {
                            m_Files[0].m3u8Index++;
                            m_Files[0].m3u8Offset = 0;

                            if (m_Files[0].m3u8Index == m_Files[0].m3u8Links.Count)
                            {
                                RefreshM3u8Links();

                                m_Files[fileIndex].FileSize = (downloadedFileSize / m_Files[0].m3u8Index) * m_Files[0].m3u8Links.Count;
                                    

                            }
                        }
                        else
                        {
                             // A partly read segment remembers its offset. On the last segment one
                             // byte is added to the size, so the outer test keeps the loop running
                             // to finish it.
                             m_Files[0].m3u8Offset += totalBytesWritten;

                            if (m_Files[0].m3u8Index == m_Files[0].m3u8Links.Count - 1)
                               m_Files[fileIndex].FileSize+=1;
                                


                        }
                    }
                    else
                    {
                        // An estimated size becomes the real length once the stream ends.
                        // Otherwise the extra byte keeps the file ahead of the byte count, so
                        // GetWantedIndexAndOffset chooses this file again.
                        if (m_Files[fileIndex].IsFileSizeRealValue == false)
                        {
                            long downloadedFileSize = new FileInfo(m_Files[fileIndex].DownloadFilePath).Length;


                            if (bytesRead == 0 && downloadedFileSize > 0)
                                m_Files[fileIndex].FileSize = downloadedFileSize;
                            else
                                m_Files[fileIndex].FileSize = downloadedFileSize + 1; // to avoid dividing by zero error.
                        }
                    }
                    #endregion
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Sleeps in 50 ms steps while the shared BandwidthLimiter reports its limit is reached,
        /// then reads one chunk and reports its size to the limiter.
        /// </summary>
        private static int Read(long bufferSize, Stream stream, byte[] buffer)
        {
            while (BandwidthLimiter.IsLimitReached())
            {
                Thread.Sleep(50);
            }

            int bytesRead = stream.Read(buffer, 0, (int)bufferSize);
            BandwidthLimiter.AddReadBytes(bytesRead);
            return bytesRead;
        }

        /// <summary>
        /// Acts only the first time a file's real length is known. For example, ContentLength
        /// 700000 at offset 300000 gives 1,000,000. Taken from the first real data file, that size
        /// is copied to later files of the same type that are still estimates, and then every task
        /// is saved.
        /// </summary>
        private void SetFileSize(int fileIndex, long contentLength, long offset, bool isFirstFileMetaDataFile)
        {
            if (!m_Files[fileIndex].IsFileSizeRealValue && contentLength != -1)
            {
                long fileSize = contentLength + offset;
                m_Files[fileIndex].FileSize = fileSize;
                m_Files[fileIndex].IsFileSizeRealValue = true;

                if ((fileIndex == 0 && !isFirstFileMetaDataFile) || (fileIndex == 1 && isFirstFileMetaDataFile))
                {
                    for (int i = fileIndex + 1; i < m_Files.Count; i++)
                    {
                        if (!m_Files[i].IsFileSizeRealValue && m_Files[i].IsVideo == m_Files[fileIndex].IsVideo)
                            m_Files[i].FileSize = fileSize;
                    }
                }

                m_TasksManager.SaveAllTasks(true);
            }
        }

        /// <summary>
        /// Any failure to open the file fails the task with AccessDenied and returns null, which
        /// ends the download loop.
        /// </summary>
        private FileStream GetFileStream(int fileIndex)
        {
            try
            {
                return new FileStream(m_Files[fileIndex].DownloadFilePath, GetFileMode());
            }
            catch (UnauthorizedAccessException)
            {
                m_TaskStatus = TaskStatus.Failed;
                OnError(new TaskErrorEventArgs(TaskErrors.AccessDenied));
                return null;
            }
            catch (DirectoryNotFoundException)
            {
                m_TaskStatus = TaskStatus.Failed;
                OnError(new TaskErrorEventArgs(TaskErrors.AccessDenied));
                return null;
            }
            catch (IOException ex)
            {
                m_TaskStatus = TaskStatus.Failed;
                OnError(new TaskErrorEventArgs(TaskErrors.AccessDenied));
                Core.CoreManager.Instance.AddError(ex.Message, 212);
                return null;
            }
            catch (Exception)
            {
                m_TaskStatus = TaskStatus.Failed;
                OnError(new TaskErrorEventArgs(TaskErrors.AccessDenied));
                Core.CoreManager.Instance.AddError(m_Files[fileIndex].DownloadFilePath, 213);
                return null;
            }
        }
          
        
        /// <summary>
        /// Refreshes the m3u8 file, ads all the links, with no duplications
        /// </summary>
        private void RefreshM3u8Links()
        {
            // Once links exist, fetches are kept at least 8500 ms apart, while the first fetch is
            // immediate. For example, a fetch 3000 ms after the last one sleeps 5500 ms first.
            if (m_Files[0].m3u8Links.Count > 0)
            {
                TimeSpan timeSpan = DateTime.Now.Subtract(prevM3u8Refresh);

                if (timeSpan.TotalMilliseconds < 8500)
                    Thread.Sleep(8500 - (int)timeSpan.TotalMilliseconds);
            }

            prevM3u8Refresh = DateTime.Now;

            string str = GetM3u8LinksString();
            if (str != null)
            {
                // Matches only absolute https URLs that stand alone on a line. Links already
                // stored, compared by sequence number, are skipped.
                Match m = Regex.Match(str, @"\n(?<segLink>https://[^\n]*)\n");
                while (m.Success)
                {
                    string link = GetSeq(m.Groups["segLink"].Value);

                    if (!MatchSequences(m_Files[0].m3u8Links, link))
                    {
                        m_Files[0].m3u8Links.Add(m.Groups["segLink"].Value);
                    }
                    m = m.NextMatch();
                }
            }
        }

        private string GetM3u8LinksString()
        {
            try
            {
                bool isFatal, isNotFound;
                // Fetches the playlist from offset 0 and reads it as UTF-8. Any exception,
                // including one from a null response, returns null and leaves the stored links
                // unchanged.
                HttpWebResponse m3u8Res = HttpUtils.GetWebResponse(m_chosenVideoLink.Url[0], 0, out isFatal,out isNotFound, m_Parser.Authenticator, m_chosenVideoLink.Referer, false, true);

                Stream m3u8stream = m3u8Res.GetResponseStream();

                Encoding encording = Encoding.GetEncoding("utf-8");
                StreamReader sr = new StreamReader(m3u8stream, encording);
                string str = sr.ReadToEnd();

                m3u8Res.Close();
                return str;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// determines if link in the m3u8 file was already downloaded.
        /// </summary>
        private bool MatchSequences(List<string> links, string linkToLook)
        {
            // Compares the key of each stored link with the key of the new link, one link at a
            // time.
            foreach (string link in links)
            {
                if (GetSeq(link) == linkToLook)
                    return true;
            }
            return false;
        }


        /// <summary>
        /// return the Sequence number (the /sq/ part) of a segment link, or the link itself if there is none
        /// </summary>
        private string GetSeq(string url)
        {
            // ".../sq/123/..." gives "123", and a link without that part is compared as the whole
            // URL.
            Match m = Regex.Match(url, @"/sq/(?<sq>\d+)/");
            if (m.Success)
                return m.Groups["sq"].Value;
            else
                return url;
        }

           /// <summary>
        /// determinds which file will be downloaded next and from what offset
        /// </summary>
        /// <param name="exsting">the total size we already downloaded</param>
        /// <param name="downloadFileIndex">this will return the file index that will be downloded</param>
        /// <param name="offset">this is the offset inside that file that will be asked for the download</param>
        private void GetWantedIndexAndOffset(long exsting,out int downloadFileIndex,out long offset)
        {
            // Walks the files adding up their sizes. The first file of size 0 is chosen at offset
            // 0. Otherwise the first file whose running end passes the byte count is chosen, at
            // the count minus the bytes before it. For sizes 100, 200 and 50 with 250 bytes done,
            // this gives index 1 at offset 200 - (300 - 250) = 150. A count at or past the total
            // gives index 0, offset 0.
            downloadFileIndex = 0;
            offset = 0;


            long currentFilesSize = 0;

            for (int i = 0; i < m_Files.Count; i++)
            {

                if (m_Files[i].FileSize == 0)
                {
                    downloadFileIndex = i;
                    offset = 0;
                    return;
                }


                currentFilesSize += m_Files[i].FileSize;

                if (currentFilesSize > exsting)
                {
                    downloadFileIndex = i;
                    offset = (m_Files[downloadFileIndex].FileSize - (currentFilesSize - exsting));
                    return;
                }
            }
        }
        /// <summary>
        /// Returns the response's ContentLength, which can be -1, or 0 when there is no response.
        /// The response is disposed either way.
        /// </summary>
        private long GetUrlSize(string url, string referrer = null)
        {
            bool isFatal, isNotFound;
            HttpWebResponse response = HttpUtils.GetWebResponse(url, 0, out isFatal, out isNotFound, m_Parser.Authenticator, referrer);

            if (response != null)
                using (response)
                    return response.ContentLength;
            else  
                return 0;
        }

        /// <summary>
        /// CreateNew only for a fresh start whose first file doesn't exist yet. FileMode.Append
        /// opens the file at its end, and creates it when it is missing.
        /// </summary>
        private FileMode GetFileMode()
        {
            if (m_existingData == 0 && !File.Exists(m_Files[0].DownloadFilePath))
                return FileMode.CreateNew;
            else
                return FileMode.Append;
        }
        /// <summary>
        /// With several files, muxing gets 1% and conversion gets 99% when converting, or muxing
        /// gets the whole bar when not. A single file gives conversion the whole bar, and an empty
        /// list keeps the previous values.
        /// </summary>
        private void SetProgressShares()
        {

            if (m_Files.Count > 1)
            {
                if (m_ConversionNeeded)
                {
                    mergeProgressShare = 1;
                    convertProgressShare = 99;
                }
                else
                {
                    mergeProgressShare = 100;
                    convertProgressShare = 0;
                }
            }
            else if (m_Files.Count == 1)
            {
                mergeProgressShare = 0;
                convertProgressShare = 100;
            }
        }

        /// <summary>
        /// Runs the merge, mux and convert steps in that order, and each runs only if the one
        /// before it succeeded. Failures inside muxing or conversion record diagnostics in
        /// extraData and rethrow.
        /// </summary>
        private bool CombineFiles()
        {
            SetProgressShares();


            bool success = true;

            if (m_IsMergingVideoFilesNeeded != IsMergingVideoFilesNeeded.NoNeed)
            {
                success = MergeMultipleVideoFiles();
            }

            // merge the audio and video.
            if (success && m_IsMergingVideoAndAudioNeeded)
            {
                try
                {
                    success = MergeAudioAndVideo();
                }
                catch (Exception e)
                {
                    string urls = "null";
                    if (m_chosenVideoLink != null)
                        urls = m_chosenVideoLink.Url.Count.ToString();

                    DownloadTask.extraData = "Error in MergeAudioAndVideo. Url=" + m_ParseResult.Url +
                        ". UrlsCount=" + urls + ". filesCount=" + m_Files.Count;
                    throw e;
                }
                    
            }

            // convert to requested format.
            if (success)
            {
                // Set once merging and muxing have succeeded, whether or not a conversion follows.
                m_OriginalFilesAreDeleted = true;
                if (m_ConversionNeeded)
                {
                    try
                    {
                        success = ConvertToOtherFormat();
                    }
                    catch (Exception e)
                    {
                        string urls = "null";
                        if (m_chosenVideoLink != null)
                            urls = m_chosenVideoLink.Url.Count.ToString();
                        DownloadTask.extraData = "Error in ConvertToOtherFormat. Url=" + m_ParseResult.Url +
                            ". UrlsCount=" + urls + ". filesCount=" + m_Files.Count;
                        throw e;
                    }
                }

            }

            return success;

        }




        /// <summary>
        /// Video parts are merged first so that, when audio parts are merged next, the video sits
        /// at the front of the list and the audio at the end.
        /// </summary>
        private bool MergeMultipleVideoFiles()
        {
            // first combine all the video, then all the audio
            if (!MergeMultipleFilesFirst(true))
                return false;

            if (!MergeMultipleFilesFirst(false))
                return false;

            return true;
        }
        /// <summary>
        /// Copies the parts byte for byte into one new file, in list order. On any error it deletes
        /// the partial output and returns false.
        /// </summary>
        private bool MergeMultipleFiles(List<DownloadFile> files,string tempFilePath)
        {
            try
            {


                using (FileStream newStream = File.Create(tempFilePath))
                {
                    foreach (DownloadFile df in files)
                    {
                        using (FileStream oldStream = File.OpenRead(df.DownloadFilePath))
                        {
                            oldStream.CopyTo(newStream);
                        }
                    }
                }


                return true;
            }
            catch
            {
                try
                {
                    File.Delete(tempFilePath);
                }
                catch { }
            }

            return false;
        }

        /// <summary>
        /// Merges every part of one type into a single file with the first part's extension, either
        /// by byte copy or by the ffmpeg concat demuxer. It then swaps the parts for the result:
        /// video at index 0 and audio at the end, which is where MergeAudioAndVideo looks for them.
        /// Fewer than two parts needs no work.
        /// </summary>
        private bool MergeMultipleFilesFirst(bool isVideo)
        {

            List<DownloadFile> tempDownloadFiles = GetFilesByType(m_Files, isVideo);

            if (tempDownloadFiles.Count < 2)
                return true;

            string tempFilePath = CreateTempFile(m_ConversionNeeded || m_IsMergingVideoAndAudioNeeded == true, tempDownloadFiles[0].DownloadFilePath.Substring(tempDownloadFiles[0].DownloadFilePath.LastIndexOf(".") + 1));


            #region Merge Multipl Video Files

            if (m_IsMergingVideoFilesNeeded == IsMergingVideoFilesNeeded.BinaryMerge)
            {
                if (!MergeMultipleFiles(tempDownloadFiles,tempFilePath))
                    return false;
            }
            else
            {
                string inputFilePath = CreateTempFile(true, "txt");

                using (StreamWriter outfile = new StreamWriter(inputFilePath))
                {
                    for (int i = 0; i < tempDownloadFiles.Count; i++)
                    {
                            // Each line uses the concat demuxer's "file '<path>'" form. The option
                            // -safe 0 lets it accept these absolute paths, and -c copy joins them
                            // without re-encoding.
                            outfile.WriteLine("file '" + tempDownloadFiles[i].DownloadFilePath + "'");                   
                    }
                }

                string arguments = "-f concat -safe 0 -i \"" + inputFilePath + "\" -c copy \"" + (tempFilePath) + "\"";


                m_converterProccess = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "ffmpeg.exe",
                        Arguments = arguments,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true
                    }
                };



                try
                {
                    m_converterProccess.Start();
                }
                catch
                {
                    return false;
                }
                m_converterProccess.BeginErrorReadLine();

                while (!m_converterProccess.HasExited)
                {
                    Thread.Sleep(100);
                }

                // A killed process counts as a pause, so the parts are kept and the step reports
                // no success.
                if (m_killed)
                {
                    m_killed = false;
                    return false;
                }


                if (inputFilePath != null)
                    try
                    {
                        File.Delete(inputFilePath);
                    }
                    catch
                    { }

                // The list file is deleted before the exit code is checked. A nonzero code keeps
                // the parts in place.
                if (m_converterProccess.ExitCode != 0)
                    return false;
            }


            // Walks backwards so RemoveAt doesn't shift the entries still to be visited.
            for (int i=m_Files.Count - 1; i>=0;i--)
            {
                if (m_Files[i].IsVideo == isVideo)
                {
                    try
                    {
                        File.Delete(m_Files[i].DownloadFilePath);
                    }
                    catch
                    { }

                    m_Files.RemoveAt(i);
                }
            }

            DownloadFile tempDf = new DownloadFile(12345678, tempFilePath, false, isVideo);

            if (isVideo)
                m_Files.Insert(0, tempDf); // insert at the start so video would come before audio
            else
                m_Files.Add(tempDf);

            // Saves every task so a restart sees the merged file instead of the deleted parts.
            m_TasksManager.SaveAllTasks(true);

            #endregion

            return true;
        }

        private List<DownloadFile> GetFilesByType(List<DownloadFile> original, bool isVideo)
        {
            List<DownloadFile> ans = new List<DownloadFile>();

            foreach (DownloadFile df in original)
            {
                if (df.IsVideo == isVideo)
                    ans.Add(df);
            }

            return ans;
        }

        /// <summary>
        /// Runs ffmpeg at below-normal priority with the subclass's arguments, writing to a
        /// temporary file, while its stderr drives the progress. Then it moves either the converted
        /// file or, on failure, the original into a title-based name. It returns true only when
        /// ffmpeg exited with code 0.
        /// </summary>
        private bool ConvertToOtherFormat()
        {
            
            string extension = Config.Format;
            m_convertedFilePath = CreateTempFile(true, extension);
            int LastFFmpegErrorCode = 0;

            totalSeconds = VidParseResult.Length;

            if (File.Exists("ffmpeg.exe"))
            {
                m_PrevPercantage = 0;
              
                m_converterProccess = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "ffmpeg.exe",
                        Arguments = GetConversionParams(this.m_Files[0].DownloadFilePath, m_convertedFilePath),
                        UseShellExecute = false,
                        RedirectStandardOutput = false,
                        RedirectStandardError = true,
                        CreateNoWindow = true
                    }
                };

                m_converterProccess.ErrorDataReceived += new DataReceivedEventHandler(Converter_ErrorDataReceived);

                try
                {
                    m_converterProccess.Start();
                }
                catch
                {
                    // -11 marks a failed process start and -10 marks a missing ffmpeg.exe in the
                    // working directory. Both take the same keep-the-original path as a nonzero
                    // exit code.
                    LastFFmpegErrorCode = -11;
                }
                if (LastFFmpegErrorCode == 0)
                {
                    try
                    {
                        m_converterProccess.PriorityClass = ProcessPriorityClass.BelowNormal;
                    }
                    catch { }

                    m_converterProccess.BeginErrorReadLine();
                    while (!m_converterProccess.HasExited)
                    {
                        Thread.Sleep(200);
                    }

                    // A kill returns before any file is moved, so m_Files[0] still points at the
                    // unconverted file.
                    if (m_killed)
                    {
                        m_killed = false;
                        return false;
                    }

                    LastFFmpegErrorCode = m_converterProccess.ExitCode;
                }
            }
            else
                LastFFmpegErrorCode = -10;

            string sourcePath;

            if (LastFFmpegErrorCode != 0)
            {
                // On failure the original file is kept, with the link's format, or the text after
                // the last dot of the file name, as its extension.
                if (m_chosenVideoLink != null)
                    extension = m_chosenVideoLink.FormatInfo.Format;
                else
                    extension = m_Files[0].DownloadFilePath.Substring(m_Files[0].DownloadFilePath.LastIndexOf(".") + 1);
                sourcePath = m_Files[0].DownloadFilePath;
                try
                {
                    File.Delete(m_convertedFilePath);
                }
                catch { }
            }
            else
            {
                 // conversion succeeded, delete the original file
                extension = Config.Format;
                sourcePath = m_convertedFilePath;
                try
                {
                    File.Delete(m_Files[0].DownloadFilePath);
                }
                catch { }
            }


            string finalPath = CreateTempFile(false, extension);

            // Tries the move up to four times, waiting 2 seconds between tries. If every try
            // fails, the file stays at its current path.
            int retries = 4;
            for (int i = 0; i < retries; i++)
            {
                try
                {
                    File.Move(sourcePath, finalPath);
                    break;
                }
                catch (Exception)
                {
                    if (i < retries - 1)
                        Thread.Sleep(2000);
                    else
                        finalPath = sourcePath;
                }
            }

            m_Files[0].DownloadFilePath = finalPath;

            return LastFFmpegErrorCode == 0;
        }

        /// <summary>
        /// Runs ffmpeg with the first file as video and the last file as audio, copying both
        /// streams by default. On success it deletes every input and leaves one output file in the
        /// list. On a kill or a nonzero exit it keeps the inputs and returns false.
        /// </summary>
        private bool MergeAudioAndVideo()
        {

            string extraParams = "-vcodec copy -acodec copy";
            string extension = m_Files[0].DownloadFilePath.Substring(m_Files[0].DownloadFilePath.LastIndexOf(".") + 1);
            

            // WebM video with m4a audio is written as mp4 without the stream copy options. If mp4
            // is also the target format, the separate conversion is dropped and muxing takes the
            // whole progress bar.
            if(extension == "webm" && m_Files.Last().DownloadFilePath.Substring(m_Files.Last().DownloadFilePath.LastIndexOf(".") + 1) == "m4a")
            {
                extension = "mp4";
                extraParams = "";

                if (m_Config.Format == "mp4")
                {
                    m_ConversionNeeded = false;
                    SetProgressShares();
                }
            }

            // The output gets a temporary name when a conversion follows, and a title-based name
            // otherwise.
            string outputFile = CreateTempFile(m_ConversionNeeded, extension);
            
            

             m_converterProccess = new Process
             {
                 StartInfo = new ProcessStartInfo
                 {
                     FileName = "ffmpeg.exe",
                     Arguments = "-i \"" + m_Files[0].DownloadFilePath + "\" -i \"" + m_Files.Last().DownloadFilePath + "\" " + extraParams + " \"" + outputFile + "\"",
                     UseShellExecute = false,
                     RedirectStandardOutput = true,
                     RedirectStandardError = true,
                     CreateNoWindow = true
                 }
             };


            m_converterProccess.ErrorDataReceived += new DataReceivedEventHandler(Muxer_ErrorDataReceived);

            try
            {
                m_converterProccess.Start();
            }
            catch
            {
                return false;
            }
            m_converterProccess.BeginErrorReadLine();

            while (!m_converterProccess.HasExited)
            {
                Thread.Sleep(100);
            }

            if(m_killed)
            {
                m_killed = false;
                return false;
            }

            if (m_converterProccess.ExitCode != 0)
                return false;

            foreach (DownloadFile df in m_Files)
            {
                try
                {
                    File.Delete(df.DownloadFilePath);
                }
                catch
                { }
            }

            m_Files = new List<DownloadFile>();

            m_Files.Add(new DownloadFile(12345678, outputFile, false,true));
            m_TasksManager.SaveAllTasks(true);

            return true;
        }

        /// <summary>
        /// Runs only when the parse result has an image URL and the setting asks for cover art. It
        /// strips ID3v1 tags and downloads the image to a file for this task. The image is embedded
        /// if it is at most 127492 bytes, then title and artist are set and the file is saved.
        /// Image errors are logged and tagging goes on, while any other error is logged and the
        /// file is left as it was.
        /// </summary>
        private void AttachImageToMusicFile(string filePath)
        {
            try
            {

                if (!string.IsNullOrEmpty(m_ParseResult.Image) && ConfigurationManager.Instance.AttachImageToMp3)
                {
                    TagLib.File file = TagLib.File.Create(filePath);

                    file.RemoveTags(TagLib.TagTypes.Id3v1);

                    bool isFatal, isNotFound;
                    var response = HttpUtils.GetWebResponse(m_ParseResult.Image, 0, out isFatal, out isNotFound, m_Parser.Authenticator);
                    if (response != null)
                    {
                        try
                        {
                            var imageStream = response.GetResponseStream();

                            Byte[] buffer = new Byte[1024];
                            FileStream destStream = new FileStream(GetPictureLocation(), FileMode.Create);
                            int bytes;
                            long totalSize = 0;
                            using (destStream)
                            {
                                while ((bytes = imageStream.Read(buffer, 0, buffer.Length)) != 0)
                                {
                                    totalSize += bytes;
                                    destStream.Write(buffer, 0, bytes);
                                }
                            }

                            if (totalSize <= 127492) // maximum of tag image size
                            {
                                TagLib.IPicture pic = new TagLib.Picture(GetPictureLocation());
                                pic.Type = TagLib.PictureType.Other;
                                pic.MimeType = FindMimeType(m_ParseResult.Image);
                                file.Tag.Pictures = new TagLib.IPicture[] { pic };
                            }
                        }
                        catch
                        {
                            Core.CoreManager.Instance.AddError("Attach Image", 600);
                        }
                        finally
                        {
                            response.Close();
                        }
                    }
                 
                    file.Tag.Title = VidParseResult.GetSongName();
                    file.Tag.Artists = new string[] { VidParseResult.Artist };

                    file.Save();
                }
            }
            catch
            {
                Core.CoreManager.Instance.AddError("Tag Image", 700);
            }
        }

        /// <summary>
        /// Decides by the URL's ending, and reports anything other than .gif or .png as JPEG.
        /// </summary>
        private string FindMimeType(string picLocation)
        {
            if(picLocation.ToLower().EndsWith(".gif"))
            {
                return "image/gif";
            }
            else if (picLocation.ToLower().EndsWith(".png"))
            {
                return "image/png";
            }
            else
            {
                return "image/jpeg";
            }
        }

        /// <summary>
        /// One picture file per task Id under the user's application data folder. It always gets a
        /// .jpg name, whatever the image type.
        /// </summary>
        private string GetPictureLocation()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                         + @"\YouTubeByClick\Images\" + Id.ToString() + ".jpg";
        }

        /// <summary>
        /// Places ffmpeg's percent inside the conversion share. For example, with shares of 1 and
        /// 99, 50% becomes 1 + 0.99 * 50 = 50.5.
        /// </summary>
        private void Converter_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            double percentage = GetPercentageFromErrorLine(e.Data);
            if (percentage != -1)
            {
                m_PrevPercantage = mergeProgressShare + (convertProgressShare / 100) * percentage;
                OnProgressChanged(new ProgressChangedEventArgs(ProgressState.Converting, m_PrevPercantage, "",0));
            }
        }

        /// <summary>
        /// Scales ffmpeg's percent by the mux share alone. For example, a share of 1 turns 50% into
        /// 0.5.
        /// </summary>
        private void Muxer_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            double percentage = GetPercentageFromErrorLine(e.Data);
            if (percentage != -1)
            {
                m_PrevPercantage = mergeProgressShare / 100 * percentage;
                OnProgressChanged(new ProgressChangedEventArgs(ProgressState.Converting, m_PrevPercantage, "", 0));
            }
        }

        /// <summary>
        /// Media duration in seconds, used as the divisor for progress. It is set from the parse
        /// length before rtmp or conversion, and otherwise from ffmpeg's Duration line.
        /// </summary>
        double totalSeconds = 0;
        private double GetPercentageFromErrorLine(string data)
        {
            

            if(totalSeconds == 0 && data != null)
            {

                // "Duration: 00:03:25" gives 0 * 3600 + 3 * 60 + 25 + 1 = 206 seconds, with one
                // second added.
                Match match = Regex.Match(data, @"Duration: (?<hours>[0-9]{2}):(?<mins>[0-9]{2}):(?<secs>[0-9]{2})");


                if (match.Success)
                {
                    totalSeconds = Utils.ParseInt(match.Groups["hours"].Value) * 3600 +
                    Utils.ParseInt(match.Groups["mins"].Value) * 60 +
                     Utils.ParseInt(match.Groups["secs"].Value)+1;
                }
            }

             // Only lines starting with "size=" or "frame=" report progress, taken from the text
             // after "time=" up to the next space. Other lines return -1, so callers ignore them.
             // An unknown duration gives 0.
             if (data != null && (data.StartsWith("size=") || data.StartsWith("frame=")))
            {
                
                double second = GetSecondFromFFmpegFormat(data.Split(new string[] { "time=" }, StringSplitOptions.RemoveEmptyEntries)[1].Split(new char[] { ' ' })[0]);


                if (totalSeconds > 0)
                {
                    return 100 * second / totalSeconds;
                }
                else
                    return 0;

            }
            else
            {
                return -1;
            }
        }

        private double GetSecondFromFFmpegFormat(string input)
        {

            // Reads HH:MM:SS.cc and drops the hundredths, so "00:01:30.50" gives 90. Any other
            // form gives 0.
            Match match = Regex.Match(input, @"(?<hours>\d\d):(?<mins>\d\d):(?<seconds>\d\d)\.(\d\d)");


            if (match.Success)
            {
                return int.Parse(match.Groups["hours"].Value) * 3600 +
                int.Parse(match.Groups["mins"].Value) * 60 +
                int.Parse(match.Groups["seconds"].Value);
            }
            else
                return 0;
        }

        /// <summary>
        /// Download speed in kilobytes per second, averaged over the last three samples.
        /// </summary>
        double m_Speed = 0;
        public double Speed
        {
            get { return m_Speed; }
        }

        /// <summary>
        /// Updates the download speed and emits progress events
        /// </summary>
        private void DownloadProgress()
        {
            // Every 2 seconds it adds a sample of the bytes written and the milliseconds elapsed,
            // restarts the timer and recomputes speed. For example, three samples of 1,048,576
            // bytes per 2000 ms give 3072 KB / 6 s = 512 KB/s.
            bool fireAction = false;
            if (m_stopWatch.ElapsedMilliseconds > 2000)
            {
                AddDownloadSpeed(m_existingData - m_startDataForExist, m_stopWatch.ElapsedMilliseconds);
                m_stopWatch.Reset();
                m_stopWatch.Start();
                m_Speed = (GetTotalDownloadedBytes() / 1024d) / (GetTotalDownloadTime() / 1000d);
                m_startDataForExist = m_existingData;
                fireAction = true;
            }



            #region calculate percentage
            // Percent of all files' combined size, which changes whenever an estimated size is
            // corrected.
            double currentProgress = (((double)m_existingData) / TotalFilesSize) * 100;

            #endregion



            #region reached pause emit progress changed event
            if (m_Paused == true)
            {

                OnProgressChanged(new ProgressChangedEventArgs(ProgressState.Pause, currentProgress,  "", m_Files[0].FileSize));
            }
            #endregion

            #region emit progress events
            else if (m_PrevPercantage + 0.5 < currentProgress | fireAction)
            {
                // A Downloading event is sent when progress rose more than half a point since the
                // last report, or when a new speed sample was taken. Otherwise the call only
                // counts as skipped.
                OnProgressChanged(new ProgressChangedEventArgs(ProgressState.Downloading, currentProgress, Utils.SpeedtoString(m_Speed), TotalFilesSize));
                 progressEventsFired++;
                m_PrevPercantage = currentProgress;
            }
            else
            {
                progressEventsSkipped++;
            }
      
            #endregion

        }

        /// <summary>
        /// Static, so these counts add up over every task in the process.
        /// </summary>
        public static int progressEventsFired = 0;
        public static int progressEventsSkipped = 0;

          /// <summary>
          /// Only the newest three samples are kept, which keeps the reported speed close to the
          /// current rate.
          /// </summary>
          private void AddDownloadSpeed(long bytesDownloaded, long milliseconds)
        {
            speedQueue.Add(new KeyValuePair<long, long>(bytesDownloaded, milliseconds));

            while (speedQueue.Count > 3)
                speedQueue.RemoveAt(0);
        }

        private long GetTotalDownloadedBytes()
        {
            long total = 0;
            foreach (KeyValuePair<long, long> kvp in speedQueue)
                total += kvp.Key;

            return total;
        }

        private long GetTotalDownloadTime()
        {
            long total = 0;

            foreach (KeyValuePair<long, long> kvp in speedQueue)
                total += kvp.Value;

            return total;
        }
        }
}
