using System;
using System.Collections.Generic;
using Configuration;

namespace Parser.Tasks
{
    /// <summary>
    /// Represents the event arguments of the NewRecommendeds event
    /// </summary>
    public class NewRecommendedsEventArgs : EventArgs
    {

        private List<Recommendation> recommendeds;

        /// <summary>
        /// Gets the new recommendeds
        /// </summary>
        public List<Recommendation> Recommendeds { get { return recommendeds; } }

        /// <summary>
        /// Initializes a new instance of the NewRecommendedEventArgs class
        /// </summary>
        /// <param name="recommendeds">The new recommendeds</param>
        public NewRecommendedsEventArgs(List<Recommendation> recommendeds)
        {
            // The list reference is stored as given, so the sender's later changes to it are
            // visible to handlers.
            this.recommendeds = recommendeds;
        }
    }
}
