/*
 * Reads a Niconico video's id from the address and builds the canonical watch page address from
 * it. It then parses the JSON embedded in that page's data-api-data attribute. For each video
 * source of the delivery session, it asks the session server for a download link through
 * CreateSession, always pairing the source with the first audio source. GetId feeds both
 * IsUrlSupported and GetDataUrl. When the page has no session object, the result carries no links
 * and asks for a login.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using AuthenticationManager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    /// <summary>
    /// Niconico videos (nicovideo.jp/watch/sm id, nico.ms/sm id): the watch page's data, then one DMC session per quality,
    /// whose http content link lives while the session does (DownloadTask parses again when it has expired)
    /// </summary>
    public class NiconicoParser : MediaSiteParser
    {
        public NiconicoParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        public override string GetId(string Url)
        {
            // The id is an optional sm, so or nm prefix plus digits, e.g. nico.ms/sm9 gives sm9.
            // Without a match the group value is empty, which IsUrlSupported treats as
            // unsupported.
            return Regex.Match(Url, @"(nicovideo\.jp/watch/|nico\.ms/)(?<id>(sm|so|nm)?\d+)").Groups["id"].Value;
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && GetId(Url) != "";
        }

        public override ParserId GetParserId()
        {
            return ParserId.NicoNico;
        }

        public override string GetSource()
        {
            return "Niconico";
        }

        public override bool IsTitleSupported(string title)
        {
            return title.EndsWith(" - ニコニコ動画") || title.EndsWith(" - Niconico Video");
        }

        public override string FixTitle(string title)
        {
            // Anchored with $, so only a trailing suffix in either language is cut.
            return Regex.Replace(title, " - (ニコニコ動画|Niconico Video)$", "");
        }

        protected override string GetDataUrl(string url)
        {
            // Rebuilds the www address from the id, so nico.ms short links lead to the same page
            // as full ones.
            return "https://www.nicovideo.jp/watch/" + GetId(url);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            // The attribute holds HTML-escaped JSON. Reading up to the next double quote works
            // because quotes inside an attribute value must be escaped as entities.
            JObject data = JObject.Parse(HttpUtility.HtmlDecode(FindStringBetween(parseConfig.PageContent, "data-api-data=\"", "\"")));
            JToken video = data["video"];
            // SelectToken gives null when any step of the path is missing; a session that is not
            // an object, such as JSON null, is treated the same way.
            JToken session = data.SelectToken("media.delivery.movie.session");
            if (session == null || session.Type != JTokenType.Object)
            {
                // no stream for a guest: the video needs a (premium) login
                return VideoResult(null, (string)video["title"], 0, "", parseConfig.Url, AuthenticationNeededReason.LoginNeeded);
            }

            List<VideoLink> links = new List<VideoLink>();
            // One session request per video source; a source whose request yields no content_uri
            // is skipped.
            foreach (string videoSource in session["videos"].Values<string>())
            {
                string link = CreateSession(session, videoSource, (string)session["audios"][0]);
                if (link != null)
                {
                    // The height comes from the source name, e.g. a source containing _720p gives
                    // 720. Names without that pattern fall back to 360.
                    Match height = Regex.Match(videoSource, @"_(?<height>\d+)p");
                    links.Add(new VideoLink(link, new FormatInfo("mp4", height.Success ? int.Parse(height.Groups["height"].Value) : 360, 128, false, false)));
                }
            }
            // thumbnail.url may be absent, in which case the image is the empty string.
            return VideoResult(links, (string)video["title"], (int)video["duration"], (string)video.SelectToken("thumbnail.url") ?? "", parseConfig.Url);
        }

        /// <summary>
        /// Asks the DMC server for a session that muxes this video and audio into one http download, and returns its link
        /// </summary>
        private string CreateSession(JToken session, string videoSource, string audioSource)
        {
            // Only the first listed server is used; its port and SSL flags are copied into the
            // request below.
            JToken server = session["urls"][0];
            // The anonymous object serializes to the nested session JSON with its property names
            // as written. The token, signature, ids and lifetimes are copied from the page's
            // session data.
            var request = new
            {
                session = new
                {
                    recipe_id = session["recipeId"],
                    content_id = session["contentId"],
                    content_type = "movie",
                    content_src_id_sets = new[] { new { content_src_ids = new[] { new { src_id_to_mux = new { video_src_ids = new[] { videoSource }, audio_src_ids = new[] { audioSource } } } } } },
                    timing_constraint = "unlimited",
                    keep_method = new { heartbeat = new { lifetime = session["heartbeatLifetime"] } },
                    protocol = new
                    {
                        name = "http",
                        parameters = new { http_parameters = new { parameters = new { http_output_download_parameters = new
                        {
                            use_well_known_port = (bool)server["isWellKnownPort"] ? "yes" : "no",
                            use_ssl = (bool)server["isSsl"] ? "yes" : "no"
                        } } } }
                    },
                    content_uri = "",
                    session_operation_auth = new { session_operation_auth_by_signature = new { token = session["token"], signature = session["signature"] } },
                    content_auth = new
                    {
                        auth_type = session.SelectToken("authTypes.http"),
                        content_key_timeout = session["contentKeyTimeout"],
                        service_id = "nicovideo",
                        service_user_id = session["serviceUserId"]
                    },
                    client_info = new { player_id = session["playerId"] },
                    priority = session["priority"]
                }
            };
            // The answer's data.session.content_uri is the muxed http link; if that path is
            // missing, the cast yields null and the caller skips the source.
            string answer = PostURL(server["url"] + "?_format=json", JsonConvert.SerializeObject(request), "application/json");
            return (string)JObject.Parse(answer).SelectToken("data.session.content_uri");
        }
    }
}
