/*
 * Mutable setup state bundling site, power domain, cabinet and report with current and total step
 * counts.
 */
using Ace.Model;

namespace Ace.Payload.Install
{
	public class SetupPayload : Payload
	{
		public Site Site { get; set; }

		public PowerDomain PowerDomain { get; set; }

		public Cabinet Cabinet { get; set; }

		public Model.Report Report { get; set; }

		public int CurrentStep { get; set; }

		public int TotalSteps { get; set; }
	}
}
