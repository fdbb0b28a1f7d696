// Stands in for the zlib library's ZOutputStream (inflating mode): zlib data written into it is
// inflated into the wrapped stream, on each Write as far as the data received so far allows.
using System;
using System.IO;
using System.IO.Compression;

namespace Lib.ZLib
{
	public class ZOutputStream : Stream
	{
		Stream output;
		MemoryStream input = new MemoryStream();
		long written;

		public ZOutputStream(Stream output)
		{
			this.output = output;
		}

		/// <summary>
		/// Inflates all data received so far and writes the bytes not written yet.
		/// Data that is not zlib throws InvalidDataException.
		/// </summary>
		public override void Write(byte[] buffer, int offset, int count)
		{
			input.Write(buffer, offset, count);
			MemoryStream inflated = new MemoryStream();
			using (ZLibStream z = new ZLibStream(new MemoryStream(input.GetBuffer(), 0, (int)input.Length), CompressionMode.Decompress))
			{
				try
				{
					z.CopyTo(inflated);
				}
				catch (InvalidDataException)
				{
					// A stream cut short ends here; what came before it is kept.
					if (inflated.Length == 0)
						throw;
				}
			}
			if (inflated.Length > written)
			{
				output.Write(inflated.GetBuffer(), (int)written, (int)(inflated.Length - written));
				written = inflated.Length;
			}
		}

		public override void Flush()
		{
			output.Flush();
		}

		public override bool CanRead { get { return false; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
	}
}
