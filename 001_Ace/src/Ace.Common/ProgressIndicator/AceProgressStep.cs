using Ace.Common.Badge;

namespace Ace.Common.ProgressIndicator
{
    /// <summary>
    /// A step (circle) of the <see cref="AceProgessLayout"/>.
    /// </summary>
    public class AceProgressStep : AceBadge
    {
        public int StepIndex { get; set; }
    }
}
