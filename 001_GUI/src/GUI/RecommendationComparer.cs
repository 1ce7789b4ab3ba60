/*
 * Orders recommendations so that those loaded from configuration come after the rest.
 */
using Configuration;
using System.Collections.Generic;

namespace GUI
{
    public class RecommendationComparer : IComparer<Recommendation>
    {
        public int Compare(Recommendation x, Recommendation y)
        {
            if (x.IsLoadedFromConfiguration && !y.IsLoadedFromConfiguration)
            {
                return 1;
            }
            else if (!x.IsLoadedFromConfiguration && y.IsLoadedFromConfiguration)
            {
                return -1;
            }

            // Ties sort by ViewCount, highest first: for x=10 and y=30 this gives 20, so x goes
            // after y.
            return y.ViewCount - x.ViewCount;
        }
    }
}
