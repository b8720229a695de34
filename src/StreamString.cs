using System;
using System.IO;
using System.Text;

/// <summary>
/// Length-prefixed string framing over a stream: a two-byte big-endian byte count followed by
/// UTF-16 bytes.
/// </summary>
public class StreamString
{
	private Stream ioStream;
	private UnicodeEncoding streamEncoding;

	public StreamString(Stream ioStream)
	{
		this.ioStream = ioStream;
		streamEncoding = new UnicodeEncoding();
	}

	public string ReadString()
	{
		int len = 0;

		// The high byte comes first, so bytes 0x01 0x02 give a length of 258.
		len = ioStream.ReadByte() * 256;
		len += ioStream.ReadByte();
		byte[] inBuffer = new byte[len];
		ioStream.ReadExactly(inBuffer, 0, len);

		return streamEncoding.GetString(inBuffer);
	}

	public int WriteString(string outString)
	{
		byte[] outBuffer = streamEncoding.GetBytes(outString);
		int len = outBuffer.Length;
		if (len > UInt16.MaxValue)
		{
			len = UInt16.MaxValue;
		}
		ioStream.WriteByte((byte)(len / 256));
		ioStream.WriteByte((byte)(len & 255));
		// Only the first 65535 bytes are sent when longer; the return value counts what was sent
		// plus the two prefix bytes.
		ioStream.Write(outBuffer, 0, len);
		ioStream.Flush();

		return len + 2;
	}
}
