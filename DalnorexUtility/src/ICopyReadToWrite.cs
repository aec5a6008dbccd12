/*
 * Copies a given read buffer into the write buffer; MultiBuffer implements it.
 */
namespace Dalnorex.Utility
{
	public interface ICopyReadToWrite
	{
		void CopyReadToWrite(int readbuffer);
	}
}
