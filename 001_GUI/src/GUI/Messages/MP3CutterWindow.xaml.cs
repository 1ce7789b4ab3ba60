/*
 * Shows an audio file as a drawn waveform with a play marker and two draggable cut markers, plays
 * it through a MediaPlayer, and trims it to the marked range with an external ffmpeg process. Once
 * the player reports that the media opened, Init builds the marker shapes on the WaveGraph canvas
 * and CreateWaveGraph draws one min/max line per pixel column. A resize rebuilds both after a 100
 * ms pause. Marker x positions are pixel offsets on the canvas, which GetSelTime turns into
 * seconds as a share of the canvas width. Cutting renames the source to a temporary file, runs
 * ffmpeg into a second temporary file, polls until it exits, and then Finish moves the files into
 * place.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Configuration;
using Core;
using Microsoft.Win32;
using NAudio.FileFormats.Mp3;
using NAudio.Wave;
using Parser;
using Parser.Tasks;

namespace GUI.Messages
{
	/// <summary>
	/// Interaction logic for MP3CutterWindow.xaml
	/// </summary>
	public partial class MP3CutterWindow : Window
	{        

		string m_source;
		MediaPlayer m_MediaPlayer;
		/// <summary>
		/// Tracks whether PausePlay_Click last started or paused playback; it flips on every call,
		/// including the automatic pause when the play marker reaches the end marker.
		/// </summary>
		bool m_isPlaying = false;
		string m_format;
        /// <summary>
        /// Static, so every window shares one generator for the random temporary file names made in
        /// CutButton_Click.
        /// </summary>
        protected static Random rand = new Random();
		
		/// <summary>
		/// Set by Init once the marker shapes exist; the mouse handlers check it so they never
		/// touch markers that have not been created yet.
		/// </summary>
		bool m_isInit = false;
		string m_dir;
		
		/// <summary>
		/// Drives the play marker while playing; its interval is switched between 100 ms and 500 ms
		/// in m_Timer_Tick.
		/// </summary>
		private DispatcherTimer m_timer;
		private DispatcherTimer resizeTimer;
		/// <summary>
		/// Created lazily on the first cut that outlives process.Start, then reused; it polls the
		/// ffmpeg process every 200 ms.
		/// </summary>
		private DispatcherTimer m_FFmpegSleep;
		
		private string m_title;
		
		private Line PlayPositionLine;
		
		//play position selector
		private Polygon LeftSelectorBottom;
		private Polygon LeftSelectorTop;
		/// <summary>
		/// System.Windows.Point is a struct, so these copies are edited and then written back into
		/// the polygon's Points collection for the shape to change.
		/// </summary>
		private Point SelectorTopPoint1,SelectorTopPoint2,SelectorTopPoint3;
		private Point SelectorBottomPoint1,SelectorBottomPoint2,SelectorBottomPoint3;
		
		private Polygon CutSelection;
		private Point CutSelectionPoint1,CutSelectionPoint2,CutSelectionPoint3,CutSelectionPoint4;
		
		//cut position selector
		private Line CutPositionLine;
		private Polygon RightSelectorTop;
		private Point CutTopPoint1, CutTopPoint2, CutTopPoint3;
		
		private Line RightPositionLine;
		private Polygon RightSelectorBottom;
		private Point CutBottomPoint1, CutBottomPoint2, CutBottomPoint3;
		
		private bool leftMouseDown;
		private bool rightMouseDown;
		
		/// <summary>
		/// Shared between CutButton_Click, m_FFmpegSleep_Tick and Finish, which reads the exit code
		/// and closes it.
		/// </summary>
		private Process process;
		
		/// <summary>
		/// Temporary names: leftFile holds the renamed source during a cut and rightFile receives
		/// ffmpeg's output; Finish decides which of them survives.
		/// </summary>
		private string leftFile;
		private string rightFile;
		private string finalFile;
		
		public MP3CutterWindow(string FilePath, string fileTitle, int length, string format, string dir)
		{
			this.InitializeComponent();
			LanguageManager.Instance.SetLanguage(Resources);
			
			WinUtils.CenterWindow(this);
			Title_Bar.SetTitle(FindResource("Audio_Editor").ToString());
			
			m_source = FilePath;
			m_format = format;
			m_dir = dir;
			
			this.Closed += new EventHandler(this.MP3CutterWindow_Closed) ;
			
			m_title = fileTitle + "  " + Utils.SecondsToString(length);
			LabelDetail.Content = FindResource("Loading").ToString();
			
			m_MediaPlayer = new MediaPlayer();
            m_MediaPlayer.MediaOpened += new EventHandler(this.m_MediaPlayer_MediaOpened);
            m_MediaPlayer.MediaFailed += new EventHandler<ExceptionEventArgs>(this.m_MediaPlayer_MediaFailed);
            try 
            {
                 // Opening is asynchronous; the window stays disabled until MediaOpened or
                 // MediaFailed fires.
                 m_MediaPlayer.Open(new Uri(FilePath));
            }
            catch (Exception e) 
            {
                 // Records the URI for error reporting before the exception is rethrown to the
                 // caller.
                 Parser.Tasks.DownloadTask.extraData = "URI = " + FilePath;
                 throw e;
            }           

			m_timer = new DispatcherTimer();
			m_timer.Tick += new EventHandler(this.m_Timer_Tick);
			// Zero interval at first; PausePlay_Click sets 500 ms when playback starts.
			m_timer.Interval = new TimeSpan(0,0,0,0,0);
			
			resizeTimer = new DispatcherTimer();
			resizeTimer.Tick += new EventHandler(this.resizeTimer_Tick);
			// Used as a debounce: Window_SizeChanged restarts it, so the redraw happens only after
			// 100 ms without further size changes.
			resizeTimer.Interval = new TimeSpan(0,0,0,0,100);
			
			this.IsEnabled = false;
		}
		
		/// <summary>
		/// Only re-enables the window and shows the failure text, so m_isInit stays false and the
		/// mouse handlers do nothing.
		/// </summary>
		private void m_MediaPlayer_MediaFailed(object sender, ExceptionEventArgs e)
		{
			LabelDetail.Content = FindResource("Failed").ToString();
			this.IsEnabled = true;
		}
		
		private void m_MediaPlayer_MediaOpened(object sender, EventArgs e)
		{
			Init();
			CreateWaveGraph(m_source);
			
			// Hooked only after the first drawing, so a resize before the media opens never
			// triggers a rebuild without a duration.
			this.SizeChanged += new SizeChangedEventHandler(Window_SizeChanged);
			LabelDetail.Content = m_title;
			this.IsEnabled = true;
		}
		
		/// <summary>
		/// Order matters: CreateCutPositionSelector reads the button positions the marker lines
		/// also use, and it is added to the canvas last, so the translucent selection is drawn
		/// above the waveform lines added later? No: CreateWaveGraph runs after Init, so its lines
		/// are added after and drawn on top of the markers.
		/// </summary>
		private void Init()
		{
			m_isInit = true;
			CreatePlayPositionLine();
			CreateCutPositionLine();
			CreateCutPositionSelector1();
			CreateCutPositionSelector();
		}

		/// <summary>
		/// Builds the play marker: a vertical line with small downward and upward pointing
		/// triangles, 4 px wide and 3 px tall, at the top and bottom of the canvas, starting at x =
		/// 0.
		/// </summary>
		private void CreatePlayPositionLine()
		{
			PlayPositionLine = new Line();
			PlayPositionLine.Stroke = new SolidColorBrush(Color.FromRgb(153, 203, 162));
			PlayPositionLine.StrokeThickness = 1;
			
			LeftSelectorTop = new Polygon();
			LeftSelectorTop.Stroke = new SolidColorBrush(Color.FromRgb(153, 203, 162));
			LeftSelectorTop.Fill = new SolidColorBrush(Color.FromRgb(153, 203, 162));
			LeftSelectorTop.StrokeThickness = 1;
			
			LeftSelectorBottom = new Polygon();
			LeftSelectorBottom.Stroke = new SolidColorBrush(Color.FromRgb(153, 203, 162));
			LeftSelectorBottom.Fill = new SolidColorBrush(Color.FromRgb(153, 203, 162));
			LeftSelectorBottom.StrokeThickness = 1;
			
			SelectorTopPoint1 = new Point(-2 , 0);
			SelectorTopPoint2 = new Point(2, 0);
			SelectorTopPoint3 = new Point(0, 3);
			SelectorBottomPoint1 = new Point(-2, WaveGraph.ActualHeight);
			SelectorBottomPoint2 = new Point(2, WaveGraph.ActualHeight);
			SelectorBottomPoint3 = new Point(0, WaveGraph.ActualHeight - 3);
			
			LeftSelectorTop.Points = new PointCollection() { SelectorTopPoint1, SelectorTopPoint2, SelectorTopPoint3 };
			LeftSelectorBottom.Points = new PointCollection() { SelectorBottomPoint1, SelectorBottomPoint2, SelectorBottomPoint3 };
			
			PlayPositionLine.X1 = 0;
			PlayPositionLine.X2 = 0;
			PlayPositionLine.Y1 = 0;
			PlayPositionLine.Y2 = WaveGraph.ActualHeight;
				
			WaveGraph.Children.Add(PlayPositionLine);
			WaveGraph.Children.Add(LeftSelectorTop);
			WaveGraph.Children.Add(LeftSelectorBottom);
		}
		
		/// <summary>
		/// Moves the play line and both triangles to x; each point is rebuilt and written back
		/// because Point is a value type.
		/// </summary>
		private void UpdatePlayPositionLine(double x)
		{
			PlayPositionLine.X1 = x;
			PlayPositionLine.X2 = x;
			PlayPositionLine.Y1 = 0;
			PlayPositionLine.Y2 = WaveGraph.ActualHeight;
			
			SelectorTopPoint1.X = x - 2;
			SelectorTopPoint1.Y = 0;
			SelectorTopPoint2.X = x + 2;
			SelectorTopPoint2.Y = 0;
			SelectorTopPoint3.X = x;
			SelectorTopPoint3.Y = 3;
			
			LeftSelectorTop.Points[0] = SelectorTopPoint1;
			LeftSelectorTop.Points[1] = SelectorTopPoint2;
			LeftSelectorTop.Points[2] = SelectorTopPoint3;
			
			SelectorBottomPoint1.X = x - 2;
			SelectorBottomPoint1.Y = WaveGraph.ActualHeight;
			SelectorBottomPoint2.X = x + 2;
			SelectorBottomPoint2.Y = WaveGraph.ActualHeight;
			SelectorBottomPoint3.X = x;
			SelectorBottomPoint3.Y = WaveGraph.ActualHeight - 3;
			
			LeftSelectorBottom.Points[0] = SelectorBottomPoint1;
			LeftSelectorBottom.Points[1] = SelectorBottomPoint2;
			LeftSelectorBottom.Points[2] = SelectorBottomPoint3;
		}
		
		/// <summary>
		/// Maps a canvas x to a time as a share of the width; with width 500, x 125 and a 200 s
		/// duration it gives 50 s. Before the duration is known it returns zero.
		/// </summary>
		private TimeSpan GetSelTime(double x)
		{
			double seconds = 0;
			if (m_MediaPlayer.NaturalDuration.HasTimeSpan)
			{
				seconds = (x / WaveGraph.ActualWidth) * m_MediaPlayer.NaturalDuration.TimeSpan.TotalSeconds;
			}
			
			return TimeSpan.FromSeconds(seconds);
		}
		
		/// <summary>
		/// Uses hh:mm:ss from one hour on, otherwise mm:ss; 50 s gives "00:50" and 3725 s gives
		/// "01:02:05".
		/// </summary>
		private string GetSelTimeText(TimeSpan time)
		{
			if (time.TotalHours >= 1)
			{
				return time.ToString("hh\\:mm\\:ss");
			}
			return time.ToString("mm\\:ss");
		}
		
		/// <summary>
		/// Moves the play marker and seeks the player there, returning the new position as text, or
		/// an empty string while the duration is unknown.
		/// </summary>
		private string ChangeLeftTime(double x)
		{
			UpdatePlayPositionLine(x);
			
			if (m_MediaPlayer.NaturalDuration.HasTimeSpan)
			{
				m_MediaPlayer.Position = GetSelTime(x);
				return GetSelTimeText(m_MediaPlayer.Position);
			}
			else
			{
				return "";
			}
		}
		
		/// <summary>
		/// Spans the translucent selection rectangle from the centre of CutButton to the centre of
		/// CutButton1; points 1 and 2 form its left edge and points 3 and 4 its right edge.
		/// </summary>
		private void CreateCutPositionSelector()
		{
			double x = CutButton.Margin.Left + CutButton.ActualWidth / 2;
			double y = CutButton1.Margin.Left + CutButton1.ActualWidth / 2;
			
			CutSelection = new Polygon();
			LinearGradientBrush SelectionBrush = new LinearGradientBrush();
			SelectionBrush.StartPoint = new Point(0.5, 0);
            SelectionBrush.EndPoint = new Point(0.5, 1);
            SelectionBrush.GradientStops.Add(new GradientStop(Color.FromRgb(174, 209, 255), 0));
            SelectionBrush.GradientStops.Add(new GradientStop(Color.FromRgb(173, 209, 255), 0));
            SelectionBrush.GradientStops.Add(new GradientStop(Color.FromRgb(75, 162, 230), 0));
			CutSelection.Fill = SelectionBrush;
			CutSelection.Opacity = 0.4;

			
			CutSelectionPoint1 = new Point(x , 0);
			CutSelectionPoint2 = new Point(x, WaveGraph.ActualHeight);
			CutSelectionPoint3 = new Point(y, WaveGraph.ActualHeight);
			CutSelectionPoint4 = new Point(y, 0);
			
			CutSelection.Points = new PointCollection() { CutSelectionPoint1, CutSelectionPoint2, CutSelectionPoint3, CutSelectionPoint4 };			
			WaveGraph.Children.Add(CutSelection);
		}
		
		/// <summary>
		/// The start marker sits at the centre of CutButton, so the button's margin and the line
		/// stay matched; the label shows the matching start time.
		/// </summary>
		private void CreateCutPositionLine()
		{
			CutPositionLine = new Line();
			CutPositionLine.Stroke = new SolidColorBrush(Color.FromRgb(124, 181, 230));
			CutPositionLine.StrokeThickness = 1;
			
			RightSelectorTop = new Polygon();
			RightSelectorTop.Stroke = new SolidColorBrush(Color.FromRgb(53, 151, 225));
			RightSelectorTop.Fill = new SolidColorBrush(Color.FromRgb(53, 151, 225));
			RightSelectorTop.StrokeThickness = 1;
			
			double x = CutButton.Margin.Left + CutButton.ActualWidth / 2;
			
			CutTopPoint1 = new Point(x , 0);
			CutTopPoint2 = new Point(x, 7);
			CutTopPoint3 = new Point(x + 7, 0);
			
			RightSelectorTop.Points = new PointCollection() { CutTopPoint1, CutTopPoint2, CutTopPoint3 };
			
			CutPositionLine.X1 = x;
			CutPositionLine.X2 = x;
			CutPositionLine.Y1 = 0;
			CutPositionLine.Y2 = WaveGraph.ActualHeight;
				
			WaveGraph.Children.Add(CutPositionLine);
			WaveGraph.Children.Add(RightSelectorTop);
			
			// Relies on NaturalDuration being known, which holds because this runs from
			// MediaOpened or a later resize.
			LabelLeft.Content = GetSelTimeText(GetSelTime(x));
		}
		
		/// <summary>
		/// Moves the start marker to x and drags only the left edge of the selection with it; the
		/// right edge points are written back unchanged.
		/// </summary>
		private void UpdateCutPositionLine(double x)
		{
			CutPositionLine.X1 = x;
			CutPositionLine.X2 = x;
			CutPositionLine.Y1 = 0;
			CutPositionLine.Y2 = WaveGraph.ActualHeight;
			
			CutTopPoint1.X = x;
			CutTopPoint1.Y = 0;
			CutTopPoint2.X = x + 7;;
			CutTopPoint2.Y = 0;
			CutTopPoint3.X = x;
			CutTopPoint3.Y = 7;
			
			RightSelectorTop.Points[0] = CutTopPoint1;
			RightSelectorTop.Points[1] = CutTopPoint2;
			RightSelectorTop.Points[2] = CutTopPoint3;
			
			CutSelectionPoint1.X = x;
			CutSelectionPoint2.X = x;
			CutSelection.Points[0] = CutSelectionPoint1;
			CutSelection.Points[1] = CutSelectionPoint2;
			CutSelection.Points[2] = CutSelectionPoint3;
			CutSelection.Points[3] = CutSelectionPoint4;
		}
		
		/// <summary>
		/// Builds the end marker at the centre of CutButton1, with its flag triangle pointing left,
		/// the mirror of the start marker's flag.
		/// </summary>
		private void CreateCutPositionSelector1()
		{
			RightPositionLine = new Line();
			RightPositionLine.Stroke = new SolidColorBrush(Color.FromRgb(124, 181, 230));
			RightPositionLine.StrokeThickness = 1;
			
			RightSelectorBottom = new Polygon();
			RightSelectorBottom.Stroke = new SolidColorBrush(Color.FromRgb(53, 151, 225));
			RightSelectorBottom.Fill = new SolidColorBrush(Color.FromRgb(53, 151, 225));
			RightSelectorBottom.StrokeThickness = 1;
			
			double x = CutButton1.Margin.Left + CutButton1.ActualWidth / 2;
			
			CutBottomPoint1 = new Point(x , 0);
			CutBottomPoint2 = new Point(x, 7);
			CutBottomPoint3 = new Point(x - 7, 0);
			
			RightSelectorBottom.Points = new PointCollection() { CutBottomPoint1, CutBottomPoint2, CutBottomPoint3 };
			
			RightPositionLine.X1 = x;
			RightPositionLine.X2 = x;
			RightPositionLine.Y1 = 0;
			RightPositionLine.Y2 = WaveGraph.ActualHeight;
				
			WaveGraph.Children.Add(RightPositionLine);
			WaveGraph.Children.Add(RightSelectorBottom);
			
			LabelLeft1.Content = GetSelTimeText(GetSelTime(x));
		}
		
		/// <summary>
		/// Moves the end marker to x and drags only the right edge of the selection; m_Timer_Tick
		/// reads RightPositionLine.X1 as the stop point for playback.
		/// </summary>
		private void UpdateCutPositionSelector1(double x)
		{
			RightPositionLine.X1 = x;
			RightPositionLine.X2 = x;
			RightPositionLine.Y1 = 0;
			RightPositionLine.Y2 = WaveGraph.ActualHeight;
			
			CutBottomPoint1.X = x;
			CutBottomPoint1.Y = 0;
			CutBottomPoint2.X = x;
			CutBottomPoint2.Y = 7;
			CutBottomPoint3.X = x - 7;;
			CutBottomPoint3.Y = 0;
			
			RightSelectorBottom.Points[0] = CutBottomPoint1;
			RightSelectorBottom.Points[1] = CutBottomPoint2;
			RightSelectorBottom.Points[2] = CutBottomPoint3;
			
			CutSelectionPoint3.X = x;
			CutSelectionPoint4.X = x;
			CutSelection.Points[0] = CutSelectionPoint1;
			CutSelection.Points[1] = CutSelectionPoint2;
			CutSelection.Points[2] = CutSelectionPoint3;
			CutSelection.Points[3] = CutSelectionPoint4;
		}
		
		/// <summary>
		/// Stops playback and the position timer so neither keeps running after the window is gone.
		/// </summary>
		void MP3CutterWindow_Closed(object sender, EventArgs e)
		{
			if (m_MediaPlayer != null)
			{
				m_MediaPlayer.Stop();
				m_MediaPlayer.Close();
				m_timer.Stop();
				m_timer.Interval = new TimeSpan(0,0,0,0,0);
			}
		}
		
		/// <summary>
		/// While the position is still zero it polls every 100 ms, so the marker starts moving soon
		/// after playback begins; after that it polls every 500 ms.
		/// </summary>
		private void m_Timer_Tick(object sender, EventArgs e)
		{
			if (m_MediaPlayer.NaturalDuration.HasTimeSpan)
			{
				if (m_MediaPlayer.Position.TotalSeconds == 0)
				{
					m_timer.Interval = new TimeSpan(0,0,0,0,100);
					return;
				}
				
				if (m_timer.Interval.Milliseconds != 500)
				{
					m_timer.Interval = new TimeSpan(0,0,0,0,500);
				}
				
				//set new position for play position selector line
				double x = (m_MediaPlayer.Position.TotalSeconds / m_MediaPlayer.NaturalDuration.TimeSpan.TotalSeconds) * WaveGraph.ActualWidth;
				
				double prevX = PlayPositionLine.X1;
				UpdatePlayPositionLine(x);
				
				double nextX = x;
				// Pauses only on the tick that crosses the end marker from its left, so playback
				// started at or past the end marker is not paused again.
				if (nextX >= RightPositionLine.X1 && prevX < RightPositionLine.X1)
				{
					PausePlay_Click(this, new RoutedEventArgs());
				}
			}
		}
		
		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			resizeTimer.Stop();
			resizeTimer.Start();
		}
		
		/// <summary>
		/// Clearing the canvas removes the markers and the waveform together; Init re-creates the
		/// markers from the current button margins, and the play marker goes back to x = 0.
		/// </summary>
		private void resizeTimer_Tick(object sender, EventArgs e)
		{
			resizeTimer.Stop();
			//justify ui
			WaveGraph.Children.Clear();
			Init();
			CreateWaveGraph(m_source);
		}

		/// <summary>
		/// Decodes the MP3 and splits its decoded bytes into one pack per pixel column. Each pack
		/// becomes one vertical line from its lowest to its highest 16-bit value. Any exception
		/// ends the drawing silently, and the reader is closed in every case.
		/// </summary>
		public void CreateWaveGraph(string audioFilePath)
		{
			Mp3FileReader reader = null;
			try
			{
				int bytesPerSample = 0;
				reader = new Mp3FileReader(audioFilePath,
					frameDecompressorBuilder => new DmoMp3FrameDecompressor(frameDecompressorBuilder));
				
				WaveChannel32 stream = new WaveChannel32(reader);
				
				//16 Bit
				bytesPerSample = reader.WaveFormat.BitsPerSample / 8 * stream.WaveFormat.Channels;
				
				//Anzahl der Pixel wie der WaveGraph breit ist
				int width = (int)WaveGraph.ActualWidth;
				int height = (int)WaveGraph.ActualHeight;
				
				//Lenght in Bytes / Breite der Grafik
				int PackSizePart = (int)((double)reader.Length / (double)(width * bytesPerSample));
				
				//Packungsgroesse
				int PackSize = bytesPerSample * PackSizePart;
				int bytesRead;
				byte[] waveData = new byte[PackSize];
				
				for(float iPos = 0; iPos < width; iPos++)
				{
					//Pack einlesen...
					bytesRead = reader.Read(waveData, 0, PackSize);
					// Stops early when the data runs out before every column is drawn.
					if (bytesRead == 0)
						break;
					
					// Both start at zero, so every column reaches at least the centre line even
					// for silent or one-sided packs.
					Int16 nMin = 0;
					Int16 nMax = 0;
					
					//die einzelne Samples des Packung
					for (int i = 0; i < bytesRead; i += 2)
					{
						Int16 sample = BitConverter.ToInt16(waveData, i);
						if (sample < nMin) nMin = sample;
						if (sample > nMax) nMax = sample;
					}

                    //-->Hoehe berechnen
					float lowPercent = ((nMin - (float)Int16.MinValue) / ushort.MaxValue);
					float hiPercent = ((nMax - (float)Int16.MinValue) / ushort.MaxValue);
					double lowPos = height * lowPercent;
					double hiPos = height * hiPercent;

                    //-->Waveform im Grafik zeigen
					Line line = new Line();

					line.Stroke = new LinearGradientBrush(Color.FromRgb(192, 192, 192), Color.FromRgb(146, 146, 146), 90);
					line.X1 = iPos;
					line.X2 = iPos;
					line.Y1 = lowPos;
					line.Y2 = hiPos;
					line.StrokeThickness = 1;
					
					// Each column adds a separate Line element to the canvas, so the child count
					// grows with the canvas width.
					WaveGraph.Children.Add(line);
				}
			}
			catch
			{
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
		}
		
		/// <summary>
		/// The play icon is the second child of the button template's grid; it is shown while
		/// paused and hidden while playing, and nothing changes if that child is not an Image.
		/// </summary>
		private void PausePlay_Click(object sender, RoutedEventArgs e)
		{
			Image imgPausePlay1 = null;

			Grid buttonGrid =((Grid)PausePlay.Template.FindName("PausePlayGrid", PausePlay));
            if (buttonGrid.Children[1] is Image)
            {
                imgPausePlay1 = buttonGrid.Children[1] as Image;
            }
			
			if (m_isPlaying)
			{
				m_MediaPlayer.Pause();
				m_timer.Stop();
				m_timer.Interval = new TimeSpan(0,0,0,0,0);
				if (imgPausePlay1 != null) imgPausePlay1.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				m_MediaPlayer.Play();
				m_timer.Start();
				m_timer.Interval = new TimeSpan(0,0,0,0,500);
				if (imgPausePlay1 != null) imgPausePlay1.Visibility = System.Windows.Visibility.Hidden;
			}
			
			m_isPlaying = !m_isPlaying;
		}
		
		/// <summary>
		/// Converts the click from window coordinates to canvas coordinates by subtracting the
		/// canvas origin, then seeks there. The x is not clamped to the cut range.
		/// </summary>
		private void WaveGraph_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (m_isInit)
			{
				Point mousePos = e.GetPosition(this);
				//canvas
				Point origin = WaveGraph.TransformToAncestor(this).Transform(new Point(0, 0));
				double mousePosX = mousePos.X - origin.X;
				
				ChangeLeftTime(mousePosX);
			}
		}
		
		/// <summary>
		/// Drags the start marker while the left button is held; x is kept between 0 and one pixel
		/// left of CutButton1.
		/// </summary>
		private void LeftSelector_MouseMove(object sender, MouseEventArgs e)
		{
			if (leftMouseDown && m_isInit)
			{
				Point mousePos = e.GetPosition(this);
				//canvas
				Point origin = WaveGraph.TransformToAncestor(this).Transform(new Point(0, 0));
				double mousePosX = mousePos.X - origin.X;
				
				mousePosX = Math.Max(mousePosX, 0);
				mousePosX = Math.Min(mousePosX, CutButton1.Margin.Left - 1);
				//cut position line and play position text
				UpdateCutPositionLine(mousePosX);
				// Also seeks playback to the new start, so the play marker follows the start
				// marker.
				string text = ChangeLeftTime(mousePosX);
				
				//button
				mousePosX = Math.Min(mousePosX - CutButton.ActualWidth / 2, CutButton1.Margin.Left - CutButton.ActualWidth);
				
				Thickness m = CutButton.Margin;
				m.Left = mousePosX;
				CutButton.Margin = m;

				//label
				Thickness t = LabelLeft.Margin;
				// The time label sits 5 px left of the button.
				t.Left = mousePosX - 5;
				LabelLeft.Margin = t;
				LabelLeft.Content = text;
			}
		}
		
		private void LeftSelector_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			leftMouseDown = false;
		}

		private void LeftSelector_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			leftMouseDown = true;
		}
		
		/// <summary>
		/// Drags the end marker, keeping x between one pixel right of CutButton's right edge and
		/// the canvas width.
		/// </summary>
		private void RightSelector_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (rightMouseDown && m_isInit)
			{
				Point mousePos = e.GetPosition(this);
				//canvas
				Point origin = WaveGraph.TransformToAncestor(this).Transform(new Point(0, 0));
				double mousePosX = mousePos.X - origin.X;
				
				mousePosX = Math.Min(mousePosX, WaveGraph.ActualWidth);
				mousePosX = Math.Max(mousePosX, CutButton.Margin.Left + CutButton.ActualWidth + 1);
				
				//end position line and text
				UpdateCutPositionSelector1(mousePosX);
				LabelLeft1.Content = GetSelTimeText(GetSelTime(mousePosX));
				
				// Seeks 10 px before the end marker, but not before the start marker, so pressing
				// play previews the last part of the selection and m_Timer_Tick pauses at the end.
				ChangeLeftTime(Math.Max(mousePosX - 10, CutPositionLine.X1));
				
				//button
				mousePosX = Math.Max(mousePosX - CutButton1.ActualWidth / 2, CutButton.Margin.Left + CutButton.ActualWidth);
				
				Thickness m = CutButton1.Margin;
				m.Left = mousePosX;
				CutButton1.Margin = m;
				
				//label
				Thickness t = LabelLeft1.Margin;
				t.Left = mousePosX - 5;
				LabelLeft1.Margin = t;
			}
		}
		
		private void RightSelector_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			rightMouseDown = false;
		}
		
		private void RightSelector_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			rightMouseDown = true;
		}
		
		/// <summary>
		/// Builds the output name first; with Save As checked the dialog can replace it, and
		/// cancelling the dialog aborts the cut.
		/// </summary>
		private void CutButton_Click(object sender, RoutedEventArgs e)
		{
			bool canceled = false;
			
			finalFile = FileUtils.GetAvailableFileName(System.IO.Path.GetFileNameWithoutExtension(m_source) + " (cut)", m_format);
			
			if (chkSaveAs.IsChecked == true)
			{
				SaveFileDialog sfd = new SaveFileDialog();
				sfd.InitialDirectory = ConfigurationManager.Instance.ChoosenFolder;
				sfd.FileName = finalFile;
				sfd.DefaultExt = ".mp3";
				sfd.Filter = "(.mp3)|*.mp3";
				// Overrides the folder set three lines above, so the dialog opens in m_dir.
				sfd.InitialDirectory = m_dir;
				
				if (sfd.ShowDialog() == true)
				{
					finalFile = sfd.FileName;
				}
				else
				{
					canceled = true;
				}
			}
			
			if (!canceled)
			{
				// In limited mode no cut is made; the window closes and the main window switches
				// to the cutter tab.
				if (GlobalConfiguration.Instance.Limited)
				{
					Close();
					
					((MainWindow)MainWindow.win).SelectTab(Messages.MP3Cutter);
					return;
				}
				
				CoreManager.Instance.AddEditorAction("CutPerformed");

				if (!m_MediaPlayer.NaturalDuration.HasTimeSpan)
				{
                    CoreManager.Instance.AddError("cutter", 208);
					NiceMessageBox info = new NiceMessageBox();
					info.CutFailed();
					info.ShowDialog();
					return;
				}
				
				// Start and end become whole seconds, truncated: on a 500 px canvas with a 300 s
				// file, markers at 100 and 400 give min 60 and max 240.
				double xMin = CutPositionLine.X1 / WaveGraph.ActualWidth;
				int min = (int) (xMin * m_MediaPlayer.NaturalDuration.TimeSpan.TotalSeconds);
				
				double xMax = RightPositionLine.X1 / WaveGraph.ActualWidth;
				int max = (int) (xMax * m_MediaPlayer.NaturalDuration.TimeSpan.TotalSeconds);
				
				// Two random 10-digit names in m_dir; GetAvailableFileName keeps them from
				// colliding with existing files.
				leftFile = FileUtils.GetAvailableFileName(m_dir + "\\" + rand.Next(1000000000, 2000000000), m_format);
				rightFile = FileUtils.GetAvailableFileName(m_dir + "\\" + rand.Next(1000000000, 2000000000), m_format);
				
				try
				{
					// The source is moved aside first, so Finish can put it back or replace it; if
					// the move fails nothing else has changed yet.
					System.IO.File.Move(m_source, leftFile);
				}
				catch (System.IO.IOException)
				{
                    CoreManager.Instance.AddError("cutter", 210);
					NiceMessageBox info = new NiceMessageBox();
					info.CutFailed();
					info.ShowDialog();
					return;
				}

				
				process = new Process();
				process.StartInfo.FileName = "ffmpeg.exe";
				// Copies the audio stream without re-encoding, starting at min seconds for max -
				// min seconds; 60 and 240 give -ss 60 -t 180.
				process.StartInfo.Arguments = "-i \"" + leftFile + "\" -ss " + min + " -t " + (max - min) + " -acodec copy \"" + rightFile + "\"";
				process.StartInfo.UseShellExecute = false;
			    process.StartInfo.RedirectStandardOutput = false;
			    process.StartInfo.RedirectStandardError = true;
				process.StartInfo.CreateNoWindow = true;
				
				process.Start();
				// stderr is redirected, so it is read asynchronously to keep ffmpeg from blocking
				// on a full pipe.
				process.BeginErrorReadLine();

				// If ffmpeg is still running, the polling timer calls Finish once it exits;
				// otherwise Finish runs straight away.
				if (!process.HasExited)
				{
					if (m_FFmpegSleep == null)
					{
						m_FFmpegSleep = new DispatcherTimer();
						m_FFmpegSleep.Tick += new EventHandler(m_FFmpegSleep_Tick);
						m_FFmpegSleep.Interval = new TimeSpan(0, 0, 0, 0, 200);
					}
					
					m_FFmpegSleep.Start();
				}
				else
				{
					Finish();
				}
			}
		}
		
		/// <summary>
		/// Three outcomes: on failure the original name is restored and the partial output deleted;
		/// with Save As the original is restored and the output moved to finalFile, replacing any
		/// file there; otherwise the output replaces the source and the renamed original is
		/// deleted.
		/// </summary>
		private void Finish()
		{
			bool failed = process.ExitCode != 0;
			process.Close();
			try
			{
				if (failed)
				{
					System.IO.File.Move(leftFile, m_source);
					System.IO.File.Delete(rightFile);
				}
				else if (chkSaveAs.IsChecked == true)
				{
					System.IO.File.Move(leftFile, m_source);
					System.IO.File.Delete(finalFile);
					System.IO.File.Move(rightFile, finalFile);
				}
				else
				{
					System.IO.File.Move(rightFile, m_source);
					System.IO.File.Delete(leftFile);
				}
			}
			catch
			{
               // Any file operation error turns the result into a failure, even if ffmpeg
               // succeeded.
               CoreManager.Instance.AddError("cutter", 209);
               failed = true;
			}
			
			if (failed)
			{
				NiceMessageBox info = new NiceMessageBox();
				info.CutFailed();
				info.ShowDialog();
				return;
			}

			NiceMessageBox succes = new NiceMessageBox();
			succes.SetCutSuccess();
			succes.Closed += new EventHandler(succes_Closed);
			succes.ShowDialog();
		}
		
		/// <summary>
		/// Closes the cutter only when the source itself was overwritten; after Save As the window
		/// stays open on the unchanged source.
		/// </summary>
		private void succes_Closed(object sender, EventArgs e)
		{
			if (chkSaveAs.IsChecked == false)
			{
				Close();
			}
		}
		
		//ffmpegsleep
		private void m_FFmpegSleep_Tick(object sender, EventArgs e)
		{
			// The timer is stopped before Finish so Finish runs only once per cut.
			if (process.HasExited)
			{
				m_FFmpegSleep.Stop();
				Finish();
			}
		}
	}
}
