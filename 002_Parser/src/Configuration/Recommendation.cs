namespace Configuration
{
    /// <summary>
    /// A video recommended to the user
    /// </summary>
    public class Recommendation
    {
    }
}
