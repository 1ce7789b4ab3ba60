/*
 * Builds one ordered list of site parsers and picks the parser for a URL by walking that list. The
 * constructor creates the parsers and passes shared instances into the parsers that wrap them,
 * such as the single-video YouTube parser, the Twitter image parser and the VK parser. It adds the
 * parsers in priority order with the default parser last. Lookup normalizes the URL with FixUrl,
 * then asks each parser whether the URL is a playlist and whether it is supported. The static
 * ParserBase.Online flag decides whether playlist or single-item parsers are tried first.
 */
using System;
using System.Collections.Generic;
using Parser.Parsers.Base;
using Parser.Parsers.YouTubeParser;
using Parser.Parsers;
using Parser.Parsers.YouTubeSearch;
using Parser.Parsers.PornHub;
using AuthenticationManager;
using System.Linq;

namespace Parser
{
    public class ParserManager
    {
        private List<ParserBase> parsers;
        private HistoryParser historyStore;
        private ConversionParser converter;
        private DownloadByNameParser youTubeSearchParser;
        private YouTubeSearchResultParser youTubeSearchResultsParser;
        private Parsers.YouTubeParser.YouTubeParser youTubeParser;
        private InstagramParser instagramParser;
        private InstagramAudioParser instagramAudioParser;
        private InstagramUserParser instagramUserParser;
        private InstagramStoryParser instagramStoryParser;

        /// <summary>
        /// Two separate flags shape the list: the OnlineMode argument and the static
        /// ParserBase.Online, so a parser guarded by one does not depend on the other.
        /// </summary>
        public ParserManager(AuthenticatorBase youtubeAuthenticator, AuthenticatorBase facebookAuthenticator, AuthenticatorBase instagramAuthenticator
            , AuthenticatorBase niconicoAuthenticator, AuthenticatorBase vkAuthenticator, AuthenticatorBase tiktokAuthenticator
            , AuthenticatorBase ixiguaAuthenticator, bool OnlineMode = false)
        {
            // These TagLib settings are static and process-wide: ID3v2 tags are written as version
            // 2.3 whatever version a file had before.
            TagLib.Id3v2.Tag.DefaultVersion = 3;
            TagLib.Id3v2.Tag.ForceDefaultVersion = true;
            
            historyStore = new HistoryParser();
            converter = new ConversionParser();
            VineParser vine = new VineParser(null);
            TwitterWimgParser twitterWimg = new TwitterWimgParser(null);

            youTubeParser = new Parsers.YouTubeParser.YouTubeParser(youtubeAuthenticator);
            TwitterParser twitter = new TwitterParser(twitterWimg, this, null);
            VimeoParser vimeo = new VimeoParser(new VimeoAuthenticator());
            TumblrParser tumblr = new TumblrParser(null);
            
            instagramParser = new InstagramParser(instagramAuthenticator);
            instagramAudioParser = new InstagramAudioParser(instagramAuthenticator);
            
            XVideoParser xVideoParser = new XVideoParser(null);
            FC2Parser fc2Parser = new FC2Parser(new CookieAdder());
            ZapkolikParser zapkolikParser = new ZapkolikParser(null);
            SoundCloudParser soundCloudParser = new SoundCloudParser(null);
            // The default parser gets this zapkolikParser instance; the Zapkolik parser added to
            // the list further down is a separate instance.
            DefaultParser default_ = new DefaultParser(this, zapkolikParser);

            FacebookParser fb = new FacebookParser(facebookAuthenticator);
            // The one single-video YouTube parser is shared by the playlist, share, search and
            // other wrappers, so anything it reports, such as its Captcha flag, is seen by all of
            // them.
            YoutubePlaylistParser youtubePlaylistParser = new YoutubePlaylistParser(youtubeAuthenticator, youTubeParser);

            youTubeSearchParser = new DownloadByNameParser(youtubeAuthenticator, youTubeParser);
            youTubeSearchResultsParser = new YouTubeSearchResultParser(youtubeAuthenticator, youTubeParser, youtubePlaylistParser);

            // The order of Add calls is the lookup priority: GetParserForUrl returns the first
            // parser whose playlist answer matches and that supports the URL, so the YouTube
            // playlist parsers come before the plain YouTube parser.
            parsers = new List<ParserBase>();

            parsers.Add(youtubePlaylistParser);
            parsers.Add(new OfficalYoutubePlaylistParser(youtubeAuthenticator, youTubeParser));
            parsers.Add(youTubeParser);
            parsers.Add(new YouTubeShare(youtubeAuthenticator, youTubeParser));
            // Exactly one FC2 parser ends up in the list: FC2OnlineParser here when OnlineMode is
            // set, or an FC2Parser further down when it is not.
            if (OnlineMode)
            {
                parsers.Add(new FC2OnlineParser());
            }
            parsers.Add(new YouTubeUserParser(youtubeAuthenticator));
            parsers.Add(new DailyMotionParser(new CookieAdder()));
            parsers.Add(new DailyMotionSearchParser(null));
            parsers.Add(vimeo);

            if (!ParserBase.Online)
            {
                parsers.Add(fb);
                parsers.Add(new FacebookPagesParser(fb, facebookAuthenticator));
            }
            
            parsers.Add(new MyVideoParser(null));
            parsers.Add(new MyVideoParser2(null));
            parsers.Add(new LiveLeakParser(null));
            parsers.Add(new NiconicoParser(niconicoAuthenticator));
            parsers.Add(new FlickrParser(null));

            parsers.Add(instagramParser);
            parsers.Add(instagramAudioParser);
            instagramUserParser = new InstagramUserParser(instagramAuthenticator, OnlineMode);
            parsers.Add(instagramUserParser);
            instagramStoryParser = new InstagramStoryParser(instagramAuthenticator, OnlineMode);
            parsers.Add(instagramStoryParser);
            
            if (!OnlineMode)
            {
                parsers.Add(new FC2Parser(new CookieAdder()));
            }

            parsers.Add(twitter);
            parsers.Add(twitterWimg);
            if (ParserBase.Online)
            {
                parsers.Add(new TwitterRedirectParser(twitter, default_, null));
            }
            parsers.Add(vine);
            parsers.Add(new VineUserParser(vine, null));
            parsers.Add(new VeohParser(null));
            parsers.Add(tumblr);
            parsers.Add(new TumblrAudioParser(null));
            parsers.Add(new IzleseneParser(null));
            parsers.Add(new IzlevideoParser(null));
            parsers.Add(new ZapkolikParser(null));
            parsers.Add(new MetacafeParser(null));
            parsers.Add(new IxiguaParser(ixiguaAuthenticator));
            parsers.Add(new BreakParser(youTubeParser, null));
            parsers.Add(new VikiParser(null));
            parsers.Add(new InstagramPhotoBulk(null));
            parsers.Add(new EmbeddedParser(null));
            parsers.Add(new VevoParser(youTubeParser, null));
            parsers.Add(xVideoParser);
            parsers.Add(new XHmasterParser(null));
            parsers.Add(new PornHubParser(null));
            parsers.Add(new YouPornParser(null));

            // Audio-site parsers are only registered when ParserBase.Online is false; the set and
            // playlist parsers share the soundCloudParser instance built above.
            if (!ParserBase.Online)
            {
                parsers.Add(new Soundcloud(null));
                parsers.Add(new SoundCloudSetParser(null, soundCloudParser));
                parsers.Add(soundCloudParser);
                parsers.Add(new MixcloudParser(null));
                parsers.Add(new MixcloudPlaylistParser(null));
                parsers.Add(new MixcloudUserParser(null));
                parsers.Add(new SoundCloudPlaylistParser(null, soundCloudParser));
                parsers.Add(new SoundCloudGroupParser(null));
            }


            YouKuParser youkuParser = new YouKuParser(new CookieAdder());
            parsers.Add(youkuParser);
            parsers.Add(new TudouInsideYouKuParser(youkuParser, null));
            if (!OnlineMode)
            {
                parsers.Add(new TudouParser(null));
                parsers.Add(new TudouAlbumParser(null));
                parsers.Add(new TudouListplayParser(null));
            }
            parsers.Add(new RutubeParser(null));
            parsers.Add(new OKParser(null));
            
            VKParser vkParser = new VKParser(vkAuthenticator, this);
            parsers.Add(vkParser);
            parsers.Add(new VKWallParser(vkParser.Authenticator, vkParser));
            parsers.Add(new PeriscopeParser(null));
            parsers.Add(new QQParser(null));
            parsers.Add(new BilibiliPlaylistParser(null));
            parsers.Add(new BilibiliParser(null));
            parsers.Add(new TiktokParser(tiktokAuthenticator));

            // The search-results parser only accepts youtube.com/results URLs and always reports a
            // playlist, so it is the last specific match before the catch-all default parser.
            parsers.Add(youTubeSearchResultsParser);

            //default should be the last one
            parsers.Add(default_);
        }

        public static string FixUrl(string url)
        {
            // Input containing this marker is returned exactly as given, skipping every rewrite
            // below.
            if (url.Contains("|(@@)|"))
                return url;
            if (url.ToLower().StartsWith("ttp://") || url.ToLower().StartsWith("ttps://"))
            {
                url = "h" + url;
            }
            else if (url.ToLower().StartsWith("tp://") || url.ToLower().StartsWith("tps://"))
            {
                url = "ht" + url;
            }
            else if (url.ToLower().StartsWith("p://") || url.ToLower().StartsWith("ps://"))
            {
                url = "htt" + url;
            }
            // A URL is cut out of surrounding text only when "http" occurs after the start and the
            // text is neither markup (<div) nor an fpvo( value. The cut ends at the first space,
            // then at the first double quote. This test is case-sensitive, unlike the final check.
            if (url.Contains("http") && !url.Contains("<div") && !url.StartsWith("http") && !url.StartsWith("fpvo("))
            {
                url = url.Substring(url.IndexOf("http"));
                int index = url.IndexOf(" ");
                if (index > -1)
                {
                    url = url.Remove(index);
                }
                index = url.IndexOf("\"");
                if (index > -1)
                {
                    url = url.Remove(index);
                }
            }
            if (!url.ToLower().StartsWith("http") && !url.StartsWith("fpvo("))
            {
                url = "http://" + url;
            }
            return url;
        }

        /// <summary>
        /// Runs two passes over the list and falls back to searchParser, which may be null. When
        /// ParserBase.Online is set, playlist parsers are tried first. A single-item parser
        /// replaces that result only when the first pass found nothing or only the default parser,
        /// and not at all when returnOnlyPlaylistParser is set. Otherwise single-item parsers go
        /// first (skipped when returnOnlyPlaylistParser is set), then playlist parsers.
        /// </summary>
        public ParserBase GetParserForUrl(string url, ParserBase searchParser = null, bool returnOnlyPlaylistParser = false)
        {
            url = FixUrl(url);
            ParserBase toReturn = null;
            if (ParserBase.Online)
            {
                toReturn = GetParserForUrl(url, true);
                if ((toReturn == null || toReturn is DefaultParser) && !returnOnlyPlaylistParser)
                {
                    ParserBase result = GetParserForUrl(url, false);
                    if (result != null)
                    {
                        toReturn = result;
                    }
                }
            }
            else
            {
                if (!returnOnlyPlaylistParser)
                {
                    toReturn = GetParserForUrl(url, false);
                }
                if (toReturn == null)
                {
                    toReturn = GetParserForUrl(url, true);
                }
            }
            if (toReturn == null)
            {
                toReturn = searchParser;
            }
            return toReturn;
        }

        /// <summary>
        /// A linear scan in list order. A parser qualifies only if its own IsPlaylist answer for
        /// this URL equals isPlaylist and it supports the URL. The result is null when none
        /// qualifies, which the overload above treats as a cue for the next pass.
        /// </summary>
        public ParserBase GetParserForUrl(string url, bool isPlaylist)
        {
            url = FixUrl(url);
            foreach (ParserBase parser in parsers)
            {
                if (isPlaylist == parser.IsPlaylist(url))
                {
                    if (parser.IsUrlSupported(url))
                    {
                        return parser;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The history and conversion parsers are never added to the parsers list, so URL lookup
        /// cannot return them; this and the getters below hand out the instances built in the
        /// constructor.
        /// </summary>
        internal HistoryParser GetHistoryParser()
        {
            return historyStore;
        }

        internal ConversionParser GetConverter()
        {
            return converter;
        }

        public DownloadByNameParser GetYoutubeSearchParser()
        {
            return youTubeSearchParser;
        }

        public YouTubeSearchResultParser GetYouTubeSearchResultParser()
        {
            return youTubeSearchResultsParser;
        }

        public Parsers.YouTubeParser.YouTubeParser GetYouTubeParser()
        {
            return youTubeParser;
        }

        public InstagramParser GetInstagramParser()
        {
            return instagramParser;
        }

        public InstagramAudioParser GetInstagramAudioParser()
        {
            return instagramAudioParser;
        }

        public InstagramUserParser GetInstagramUserParser()
        {
            return instagramUserParser;
        }

        public InstagramStoryParser GetInstagramStoryParser()
        {
            return instagramStoryParser;
        }
    }
}
