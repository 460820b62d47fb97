using PlayFab.ClientModels;

namespace FrameworkOverlay
{
    /// <summary>
    /// Extension class to make PlayFab look cleaner :)
    /// </summary>
    public static class PlayFabExtension
    {
        /// <summary>
        /// Determines whether a ExecuteCloudScriptResult is success.
        /// </summary>
        /// <returns><c>true</c> if this instance is success; otherwise, <c>false</c>.</returns>
        /// <param name="result">Result.</param>
        public static bool IsSuccess(this ExecuteCloudScriptResult result)
        {
            // Only the script Error field is checked; the result must not be null.
            return result.Error == null;
        }
    }
}
