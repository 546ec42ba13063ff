/*
 * Callback signatures for signalling completion and reporting progress percentages.
 */
namespace Favorizer
{
	public delegate void DelegateProcessingFinished();
	public delegate void DelegateUpdateProgress(string action, int percent);
}
