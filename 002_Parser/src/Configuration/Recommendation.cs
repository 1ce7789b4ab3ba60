namespace Configuration
{
    /// <summary>
    /// A video recommended to the user
    /// </summary>
    public class Recommendation
    {
        public Recommendation(string link, string videoName, string imageUrl, int length, int viewCount, bool isLoadedFromConfiguration)
        {
            Link = link;
            VideoName = videoName;
            ImageUrl = imageUrl;
            Length = length;
            ViewCount = viewCount;
            IsLoadedFromConfiguration = isLoadedFromConfiguration;
        }

        /// <summary>
        /// Gets the address of the video's page
        /// </summary>
        public string Link { get; private set; }

        public string VideoName { get; private set; }

        public string ImageUrl { get; private set; }

        /// <summary>
        /// Gets the length in seconds
        /// </summary>
        public int Length { get; private set; }

        public int ViewCount { get; private set; }

        /// <summary>
        /// Gets whether the program's own configuration recommends it, rather than a site
        /// </summary>
        public bool IsLoadedFromConfiguration { get; private set; }
    }
}
