using System;
using System.Net;
using System.Net.Sockets;

namespace ET
{
	/// <summary>
	/// Provides services to set the socket IO control codes
	/// and continuously receiving packets off of the network.
	/// </summary>



	public class RawSocket
	{
		//some constants that are needed for sucessful socket interaction
		//receiving all IP packets (SIO_RCVALL)
		private const int SIO_RCVALL = unchecked((int)0x98000001);
		
		//for receiving all the packets
		byte[] m_receive_buf_bytes ;
		
		//indicates error
		private bool m_error_occurred;
		
		//the PacketArrived event handler
		private PacketArrivedEventHandler m_EventHandler;

		private Socket m_socket = null;
		private IAsyncResult m_ar = null;
		private bool m_KeepRunning;
		private int m_len_receive_buf;
		private uint m_current_listening_IP = 0;
		private AsyncCallback acb;
		
		//handles an opening and closing of the socket
		//and packet reception
		public RawSocket()
		{
			//socket related variables of the class
			m_error_occurred = false;

			//receive buffer related variables
			m_len_receive_buf = 4096;
			m_receive_buf_bytes = new byte[m_len_receive_buf];
			
			//get the local IP address and use it for binding the socket
			IPHostEntry IPHost = Dns.Resolve(Dns.GetHostName());
			
			// Binds to the first local IPv4 address; packets on any other interface are not
			// captured.
			Bind (IPHost.AddressList[0].ToString());
			//this informs us about the IP of our NIC from which packets are 
			//read off the network and then inspected to see if they 
			//are heading towards this client
			//IPaddress is just an Unsigned integer 32 bit value ORed from 
			//the 4 IP address components
			m_current_listening_IP = BitConverter.ToUInt32(IPHost.AddressList[0].GetAddressBytes(),0);
		}
		
		public void Bind(string ip)
		{
			//create the socket and set its options
			m_socket = new Socket(
				AddressFamily.InterNetwork, //address family
				SocketType.Raw,			//socket type
				ProtocolType.IP			//protocol
				);
			
			//initialize the IPEndPoint instance that we will use to bind our socket
			IPEndPoint endpoint = new IPEndPoint(
				IPAddress.Parse(ip), //IP address
				0					 //port number (any)
				);
			
			//hookup the socket
			try
			{
				m_socket.Bind(endpoint);
			}
			catch
			{
			}

			/*-------------------------------------------------------
			 -  Set the socket options using an I/O control code
			-------------------------------------------------------*/
			//if unsuccessful, set the error flag
			if (!SetSocketOption())
			{
				m_error_occurred = true;
			}
		}
		
		//this is needed if we are to get all the data of IP packets....
		private bool SetSocketOption()
		{
			bool rtn = true;
			
			try
			{
				// SIO_RCVALL with a value of 1 puts the NIC into receive-all mode; this needs
				// administrator rights and a socket that has been bound first.
				this.m_socket.IOControl(SIO_RCVALL, BitConverter.GetBytes(1), null);
			}
			catch 
			{
				rtn = false;
			}
			
			return rtn;
		}
		
		//to let the outside world know about any occuring error
		//and to know about it, if it occurs :)
		public bool ErrorOccurred
		{
			get 
			{				
				return m_error_occurred;
			}
			set
			{
				m_error_occurred = value;
			}
		}

		//receive the data and raise the packet arrived event
		private void Receive(byte[] buf, int len)
		{
			ushort local_port = 0;
			//fire packet arrived event
			PacketArrivedEventArgs e = new PacketArrivedEventArgs();
			// Offsets 12 and 16 are the source and destination fields of the IPv4 header.
			e.OriginationAddress = BitConverter.ToUInt32(buf, 12);
			e.DestinationAddress = BitConverter.ToUInt32(buf, 16);
			if (m_current_listening_IP == e.OriginationAddress)
			{
				// A direction of 1 means the packet was sent by this host and 0 means it was
				// received.
				e.Direction = 1;
			}
			else
			{
				e.Direction = 0;
			}

			// Offsets 20 to 23 hold the ports in network byte order. This assumes a 20-byte IP
			// header with no options, and the same offsets are read for UDP as well as TCP.
			e.OriginationPort = (UInt16)(buf[20] * 256 + buf[21]);
			e.DestinationPort = (UInt16)(buf[22] * 256 + buf[23]);

			local_port = (e.Direction == 1) ? e.OriginationPort : e.DestinationPort;

			e.Protocol = buf[9];

			if (e.Protocol == 6 && len >= 44)
			{
				// Offset 40 is the start of the payload when both the IP and TCP headers are 20
				// bytes long, so the first four bytes show whether this is an HTTP request or
				// response; a shorter packet has no such bytes of its own in the buffer.
				string head = System.Text.Encoding.Default.GetString(buf, 40, 4);
				if (head == "HTTP" || head == "GET " || head == "POST")
				{
					e.http = true;
					for (int n = 0; n < Form1.al.Count; n++)
					{
						Session t = (Session)Form1.al[n];
						if ( (e.OriginationAddress == t.sourceIp && e.DestinationAddress == t.destinationIp && e.OriginationPort == t.sourcePort && e.DestinationPort == t.destinationPort) || (e.DestinationAddress == t.sourceIp && e.OriginationAddress == t.destinationIp && e.DestinationPort == t.sourcePort && e.OriginationPort == t.destinationPort))
						{
							t.http = true;
							break;
						}
					}
				}
			}

			//允许端口的非入站数据立刻返回
			if (Form1.TrustPort[local_port])
			{
				if (e.Direction == 1)
					return;

				bool httpSession = false;
				for (int n = 0; n < Form1.al.Count; n++)
				{
					Session t = (Session)Form1.al[n];
					// A zero in a session field acts as a wildcard, and the first matching session
					// decides the result.
					if ( (t.sourceIp == 0 || e.OriginationAddress == t.sourceIp )
						&& (t.destinationIp == 0 || e.DestinationAddress == t.destinationIp)
						&& (t.sourcePort == 0 || e.OriginationPort == t.sourcePort)
						&& (t.destinationPort == 0 || e.DestinationPort == t.destinationPort))
					{
						if (t.http)
							httpSession = true;
						break;
					}
				}
				if (!httpSession)
					return;
			}
			
			// This value is replaced a few lines below by the received byte count.
			e.PacketLength = buf[2] * 256 + buf[3];

			//only if it is a TCP packet
			if (e.Protocol == 6)
			{
				// Offset 33 is byte 13 of the TCP header; the mask keeps the six flags URG, ACK,
				// PSH, RST, SYN and FIN.
				e.TCPflag =	(byte)(buf[33] & 0x3F);		//TCP flags
			}
			else
			{
				e.TCPflag = 0;
			}
			
			//total length of received data
			e.PacketLength = len;
			
			// This is the shared receive buffer, so the next receive overwrites it; handlers must
			// copy anything they want to keep.
			e.ReceiveBuffer = buf;
			OnPacketArrival(e);
		}

		private void OnPacketArrival(PacketArrivedEventArgs e)
		{
			//fire the event...to all, if anybody's interested
			if (m_EventHandler != null)
			{
				m_EventHandler(e);
			}
		}

		public class PacketArrivedEventArgs:EventArgs 
		{
			private byte m_TCPflag = 0;
			private byte m_direction = 0;
			private byte m_protocol = 0;
			private ushort m_destination_port = 0;
			private ushort m_origination_port = 0;
			private uint m_destination_address = 0;
			private uint m_origination_address = 0;
			private int m_total_length = 0;
			private byte[] m_receive_buf_bytes = null;
			public bool err = false;
			public bool http = false;


			public PacketArrivedEventArgs() 
			{
			}

			public UInt16 DestinationPort 
			{
				get 
				{
					return m_destination_port;
				}
				set 
				{
					m_destination_port = value;
				}
			}

			public UInt16 OriginationPort 
			{
				get 
				{
					return m_origination_port;
				}
				set 
				{
					m_origination_port = value;
				}
			}

			public UInt32 DestinationAddress 
			{
				get 
				{
					return m_destination_address;
				}
				set 
				{
					m_destination_address = value;
				}
			}

			public UInt32 OriginationAddress
			{
				get 
				{
					return m_origination_address;
				}
				set 
				{
					m_origination_address = value;
				}
			}

			public int PacketLength
			{
				get 
				{
					return m_total_length;
				}
				set 
				{
					m_total_length = value;
				}
			}

			public byte[] ReceiveBuffer
			{
				get 
				{
					return m_receive_buf_bytes;
				}
				set 
				{
					m_receive_buf_bytes = value;
				}
			}

			public byte Direction 
			{
				get 
				{
					return m_direction; 
				}
				set 
				{
					m_direction = value;
				}
			}

			public byte TCPflag
			{
				get 
				{
					return m_TCPflag;
				}
				set 
				{
					m_TCPflag = value;
				}
			}

			public byte Protocol
			{
				get 
				{
					return m_protocol;
				}
				set 
				{
					m_protocol = value;
				}
			}
		}

		//whenever a packet arrives, it fires the PacketArrivedEvent 
		public event  PacketArrivedEventHandler PacketArrival
		{
			add
			{
				m_EventHandler += value;
			}
			remove
			{
				m_EventHandler -= value;
			}
		}

		public delegate void PacketArrivedEventHandler(PacketArrivedEventArgs args);			
		
		//starts the data receiving phase
		public void Start()
		{
			// Each completed receive starts the next one until m_KeepRunning is cleared, so only
			// one receive is ever pending.
			m_KeepRunning = true;

			//let it run....to infinity ...and beyond :)
			Run();
		}
		
		//the main function responsible for continous data reception
		private void Run()
		{
			try
			{
				//wait for the data...till eternity ...and beyond
				acb = new AsyncCallback (CallReceive);
				m_ar = m_socket.BeginReceive(
					m_receive_buf_bytes, 
					0, 
					m_len_receive_buf, 
					SocketFlags.None, 
					acb,
					m_socket
					);
			}
			catch
			{
			}
		}
		
		private void CallReceive(IAsyncResult ar)
		{
			try
			{
				int result = m_socket.EndReceive(ar);
				
				//receive the data and raise the packet arrived event; a handler's exception
				//does not stop the reception
				try
				{
					Receive(m_receive_buf_bytes, result);
				}
				catch
				{
				}
				
				if (m_KeepRunning)
				{
					Run();
				}
			}
			catch
			{
			}
		}

		public void Shutdown()
		{
			if (this.m_socket != null)
			{
				// After this the pending callback fails in EndReceive, the exception is swallowed,
				// and no new receive is started. A raw socket is not connected, so its shutdown
				// can fail; the socket is closed all the same.
				try
				{
					this.m_socket.Shutdown(SocketShutdown.Both);
				}
				catch
				{
				}
				this.m_socket.Close();
				this.m_socket = null;
			}
		}
	}
}
