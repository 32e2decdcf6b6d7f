using UnityEngine;
using System;
using System.Net.Sockets;
using System.Net;

namespace TNet
{
	/// <summary>
	/// Description of a datagram.
	/// </summary>

	public struct Datagram
	{
		/// <summary>
		/// The payload and its endpoint address are kept together.
		/// </summary>
		public Buffer buffer;
		public IPEndPoint ip;
	}
}
