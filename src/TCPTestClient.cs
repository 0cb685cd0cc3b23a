/*
 * Test TCP client that connects on a background thread and logs each chunk of text the server
 * sends, while Space writes an ASCII line tagged with a random Id. socketConnection is created by
 * that thread, so Space does nothing until the connection exists.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

public class TCPTestClient : MonoBehaviour
{
	#region private members 	

	public int Port = 8002;
	public string IpConnect;
	public int Id;

	private TcpClient socketConnection;
	private Thread clientReceiveThread;

	#endregion

	void Start()
	{
		// Random.value lies in 0 to 1 inclusive, so Id runs from 0 to 1000.
		Id = (int)(UnityEngine.Random.value * 1000);
		ConnectToTcpServer();
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Space))
		{
			SendMessage();
		}
	}

	private void ConnectToTcpServer()
	{
		try
		{
			// The TcpClient constructor in ListenForData blocks until connected, so it runs off
			// the main thread; IsBackground lets the process exit while it waits.
			clientReceiveThread = new Thread(new ThreadStart(ListenForData));
			clientReceiveThread.IsBackground = true;
			clientReceiveThread.Start();
		}
		catch (Exception e)
		{
			Debug.Log("On client connect exception " + e);
		}
	}
	private void ListenForData()
	{
		try
		{
			socketConnection = new TcpClient(IpConnect, Port);
			Byte[] bytes = new Byte[1024];
			while (true)
			{
				// Get a stream object for reading 				
				using (NetworkStream stream = socketConnection.GetStream())
				{
					// Read returns 0 when the server closes, ending the inner loop; the stream is
					// disposed and break stops the thread. TCP keeps no message boundaries, so a
					// chunk can hold part of a message or several.
					int length;
					// Read incomming stream into byte arrary. 					
					while ((length = stream.Read(bytes, 0, bytes.Length)) != 0)
					{
						var incommingData = new byte[length];
						Array.Copy(bytes, 0, incommingData, 0, length);
						// Convert byte array to string message. 						
						string serverMessage = System.Text.Encoding.ASCII.GetString(incommingData);
						Debug.Log("server message received as: " + serverMessage);
					}
				}
				break;
			}
		}
		catch (SocketException socketException)
		{
			Debug.Log("Socket exception: " + socketException);
		}
	}
	private void SendMessage()
	{
		if (socketConnection == null || !socketConnection.Connected)
		{
			return;
		}
		try
		{
			// Get a stream object for writing. 			
			NetworkStream stream = socketConnection.GetStream();
			if (stream.CanWrite)
			{
				string clientMessage = Id + " This is a message from one of your clients.";
				// Convert string message to byte array.                 
				byte[] clientMessageAsByteArray = System.Text.Encoding.ASCII.GetBytes(clientMessage);
				// Write byte array to socketConnection stream.  
                stream.Write(clientMessageAsByteArray, 0, clientMessageAsByteArray.Length);
				Debug.Log("Client sent his message - should be received by server");
			}
		}
		catch (SocketException socketException)
		{
			Debug.Log("Socket exception: " + socketException);
		}
	}
}
