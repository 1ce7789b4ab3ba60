/*
 * Reads an Instagram audio page by posting its numeric id to the clips music API, as both the
 * audio cluster id and the original sound asset id, with the Instagram API headers. The metadata
 * in the answer holds a song, an original sound, or both; the song is preferred. Its fields give
 * the title, the cover, one m4a link and the length. HandleParseException turns errors into a
 * login-needed result, and ParserContent also uses it when neither kind is present.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using AuthenticationManager;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// Instagram audio pages (instagram.com/reels/audio/id): the song or original sound the reels use, from the clips music API. Needs a login.
    /// </summary>
    public class InstagramAudioParser : MediaSiteParser
    {
        public InstagramAudioParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        public override string GetId(string Url)
        {
            return Regex.Match(Url, @"instagram\.com/reels/audio/(?<id>\d+)").Groups["id"].Value;
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && GetId(Url) != "";
        }

        public override string GetSource()
        {
            return "Instagram";
        }

        public override bool IsTitleSupported(string title)
        {
            return title.Contains(" | Instagram");
        }

        public override string FixTitle(string title)
        {
            return title.Replace(" | Instagram", "");
        }

        public override ParseResult HandleParseException(Exception e, string url, string lastUrl)
        {
            return VideoResult(null, "", 0, "", url, AuthenticationNeededReason.LoginNeeded);
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            InstagramUserParser.AddApiHeaders(req);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            string id = GetId(parseConfig.Url);
            JToken metadata = JObject.Parse(PostURL("https://www.instagram.com/api/v1/clips/music/", "audio_cluster_id=" + id + "&original_sound_audio_asset_id=" + id,
                "application/x-www-form-urlencoded"))["metadata"];
            JToken song = metadata.SelectToken("music_info.music_asset_info");
            JToken sound = metadata["original_sound_info"];
            // info must be a JSON object; a null or non-object value ends the parse as login
            // needed.
            JToken info = song ?? sound;
            if (info == null || info.Type != JTokenType.Object)
            {
                return HandleParseException(null, parseConfig.Url, null);
            }

            // A song is titled "artist - title" and an original sound "username - audio title":
            // for a sound by abc titled Beat, the result is "abc - Beat".
            string title = song != null ? song["display_artist"] + " - " + song["title"] : sound.SelectToken("ig_artist.username") + " - " + sound["original_audio_title"];
            string image = (string)(song != null ? song["cover_artwork_uri"] : sound.SelectToken("ig_artist.profile_pic_url")) ?? "";
            List<VideoLink> links = new List<VideoLink> { new VideoLink((string)info["progressive_download_url"], new FormatInfo("m4a", 0, 128, false, false)) };
            // Integer division turns duration_in_ms into seconds: 15999 gives 15, and a missing
            // value gives 0.
            return VideoResult(links, title, ((int?)info["duration_in_ms"] ?? 0) / 1000, image, parseConfig.Url);
        }
    }
}
