namespace Ace.Model.Replace
{
    /// <summary>
    /// Steps of the replace flow, as offsets from the current step.
    /// </summary>
    public static class ReplaceSteps
    {
        /// <summary>
        /// From gateway configuration to finalize.
        /// </summary>
        public const int Finalize = 1;
    }
}
