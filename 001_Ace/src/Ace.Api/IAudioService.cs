/*
 * Declares two sound cues: one for a correct outcome, one for a wrong one.
 */
namespace Ace.Api
{
	public interface IAudioService
	{
		void PlayCorrectSound();

		void PlayWrongSound();
	}
}
