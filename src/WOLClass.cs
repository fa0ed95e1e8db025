using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace WOL
{
	/// <summary>
	/// Sends the Wake-on-LAN magic packet.
	/// </summary>
	public class WOLClass
	{
		public WOLClass()
		{
		}

		public void Wake(string MAC, string Broadcast, string Port)
		{
			// MAC is 12 hex digits, without separators
			byte[] mac = new byte[6];
			for (int i = 0; i < 6; i++)
			{
				mac[i] = Byte.Parse(MAC.Substring(i * 2, 2), NumberStyles.HexNumber);
			}
			// 6 bytes of 0xFF, then the MAC 16 times over
			byte[] packet = new byte[6 + 16 * 6];
			for (int i = 0; i < 6; i++)
			{
				packet[i] = 0xFF;
			}
			for (int i = 6; i < packet.Length; i++)
			{
				packet[i] = mac[(i - 6) % 6];
			}
			IPEndPoint target = new IPEndPoint(IPAddress.Parse(Broadcast), int.Parse(Port));
			UdpClient client = new UdpClient();
			try
			{
				client.EnableBroadcast = true;
				client.Send(packet, packet.Length, target);
			}
			finally
			{
				client.Close();
			}
		}
	}
}
