/*
 * Result of a send: success, no client, or failure.
 */
using System.Windows.Forms;
namespace SelsaLin
{
	public enum SendAns
	{
		Ok,
		NoClient,
		Failure,
	}
}
