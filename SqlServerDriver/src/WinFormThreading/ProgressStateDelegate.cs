/*
 * Delegate type for callbacks that take a ThreadProcessState and return nothing.
 */
using System.Windows.Forms;

namespace WinFormThreading
{
	internal delegate void ProgressStateDelegate(ThreadProcessState processState);
}
