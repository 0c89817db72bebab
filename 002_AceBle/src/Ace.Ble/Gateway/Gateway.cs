using System;
using System.Linq;
using Ace.Ble.Common;
using System.Threading;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Collections.Generic;
using Ace.Ble.Gateway.Packet;
using Ace.Ble.Gateway.TerminalIO;
using Ace.Common.Logging;
using ReactiveBluetooth.Core.Central;
using ReactiveBluetooth.Core;
using ReactiveBluetooth.Core.Types;

namespace Ace.Ble.Gateway
{
    /// <summary>
    /// Wraps a TerminalIO UART link. Each request writes one packet and then waits for a single
    /// reply packet parsed from incoming UART data.
    /// </summary>
    public sealed class Gateway : IGateway, IBleDevice, IDisposable
    {
        private readonly ILogWriter _logWriter;
	    private readonly CancellationTokenSource _disconnectedCancellationTokenSource;
		private readonly ITerminalIO _terminalIo;
	    private readonly IDisposable _connectionStateDisposable;
	    private readonly IDisposable _uartDataDisposable;
	    /// <summary>
	    /// Holds the pending reply for the request in flight. Each send replaces it, so only one
	    /// request can await a reply at a time.
	    /// </summary>
	    private TaskCompletionSource<Packet.Packet> _dataTaskCompletionSource;
	    /// <summary>
	    /// Collects UART bytes across notifications until a whole frame is present, since one frame
	    /// can arrive split over several chunks.
	    /// </summary>
	    private readonly List<byte> _recievedBuffer = new List<byte>();

	    /// <summary>
	    /// Maps the JSON type field to a concrete packet class. A type missing here fails with
	    /// DeserializePacketFailedInvalidPacketType.
	    /// </summary>
	    private readonly Dictionary<string, Type> _packetTypeLookup = new Dictionary<string, Type>();

        public Gateway(IDevice device, IList<ICharacteristic> characteristics, ILogWriter logWriter, ITerminalIO terminalIo = null)
	    {
			_packetTypeLookup.Add("challenge", typeof(Packet.ChallengePacket));
			_packetTypeLookup.Add("authentication", typeof(Packet.AuthenticationPacket));
			_packetTypeLookup.Add("ack", typeof(Packet.AckPacket));
			_packetTypeLookup.Add("nak", typeof(Packet.NotAcknowledgedPacket));
			_packetTypeLookup.Add("battbytes_status", typeof(Packet.StatusResponsePacket));
			_packetTypeLookup.Add("modem_settings", typeof(Packet.ModemSettingsPacket));

		    Device = device;
			_disconnectedCancellationTokenSource = new CancellationTokenSource();
		    // A disconnect cancels this shared source, and every linked token is built from it, so
		    // waits in flight end instead of running to their timeout. The source is never reset,
		    // so after one disconnect every later linked token starts out cancelled.
		    _connectionStateDisposable = device.ConnectionState.Subscribe(state =>
			{
			    if (state == ConnectionState.Disconnected)
			        _disconnectedCancellationTokenSource?.Cancel();
		    });

		    _logWriter = logWriter;
			_terminalIo = terminalIo ?? new Ble.Gateway.TerminalIO.TerminalIO(device, characteristics, logWriter);
		    // Subscribed last, because the handler uses _logWriter, the receive buffer and the
		    // completion source.
		    _uartDataDisposable = _terminalIo.UartData.Subscribe(DateReceived);
	    }

	    public IDevice Device { get; }

		/// <summary>
	    /// Initializes the terminal IO connection to the gateway
	    /// </summary>
	    public async Task<GatewayResult> Init(CancellationToken cancellationToken)
	    {
		    // Linked so that either the caller's token or a disconnect aborts Init.
		    var linkedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disconnectedCancellationTokenSource.Token);

		    try
		    {
			    var result = await _terminalIo.Init(linkedCancellationTokenSource.Token);
				if (!result)
					return new GatewayResult(ErrorCode.TerminalIOInitFailed);
		    }
			catch (Exception e)
			{
				_logWriter.Log("TermalIO Init failed", e, LogLevel.Error);
				return new GatewayResult(ErrorCode.TerminalIOInitFailed);
			}

		    return new GatewayResult(true);
	    }

	    public async Task<GatewayResult> Authenticate(string serialNumber, CancellationToken cancellationToken, int timeoutSeconds = 30)
	    {
		    _logWriter?.Log("Authenticate Start", LogLevel.Debug);

		    var result = await SendHello(cancellationToken);
		    if (!result.Success)
			    return result;

		    // SendHello only succeeds with a non-null challenge. Its key is the HMAC key for the
		    // serial number sent back next.
		    var packet = result.GetPacket<ChallengePacket>();

		    result = await SendKeyResponse(packet.Key, serialNumber, cancellationToken);

			_logWriter?.Log("Authenticate Done", LogLevel.Debug);
		    return result;
	    }

	    /// <summary>
		/// Send Hello packet, and waits for the challenge reply from the gateway.
		/// </summary>
	    public async Task<GatewayResult> SendHello(CancellationToken cancellationToken, int timeoutSeconds = 30)
		{
			_logWriter?.Log("SendHello Start", LogLevel.Debug);

			_dataTaskCompletionSource = new TaskCompletionSource<Packet.Packet>();

			var helloPacket = new HelloPacket();
			var result = await SendPacket(helloPacket, cancellationToken, timeoutSeconds);
			if (!result.Success)
				return new GatewayResult(ErrorCode.SendHelloFailed);

			var challengePacket = result.GetPacket<ChallengePacket>();
			if (challengePacket == null)
				return new GatewayResult(ErrorCode.SendHelloFailed, result.Packet);

			_logWriter?.Log("SendHello Done", LogLevel.Debug);
			return new GatewayResult(challengePacket);
		}

		/// <summary>
		/// Tell gateway to discard pending changes since fist discard/commit/load
		/// </summary>
	    public async Task<GatewayResult> Discard(CancellationToken cancellationToken, int timeoutSeconds = 30)
	    {
		    var packet = new DiscardPacket();
		    var result = await SendPacket(packet, cancellationToken, timeoutSeconds);
		    return result;
	    }

		/// <summary>
		/// Tell gateway to commit pending changes since fist discard/commit/load
		/// </summary>
	    public async Task<GatewayResult> Commit(CancellationToken cancellationToken, int timeoutSeconds = 30)
		{
			var packet = new CommitPacket();
		    var result = await SendPacket(packet, cancellationToken, timeoutSeconds);
		    return result;
	    }

		/// <summary>
		/// Sets the size of each battery string. Must also issue a Discard or Commit.
		/// </summary>
	    public async Task<GatewayResult> SetBatteryStringInfo(int batteriesPerString, int stringsPerSystem, CancellationToken cancellationToken, int timeoutSeconds = 30)
		{
			var packet = new StringInfoPacket(batteriesPerString, stringsPerSystem);
		    var result = await SendPacket(packet, cancellationToken, timeoutSeconds);
		    return result;
	    }

		/// <summary>
		/// Loads existing configuration from gateway. Must also issue a Discard or Commit.
		/// </summary>
		public async Task<GatewayResult> LoadExisting(CancellationToken cancellationToken, int timeoutSeconds = 30)
		{
			var packet = new LoadExistingPacket();
		    var result = await SendPacket(packet, cancellationToken, timeoutSeconds);
		    return result;
	    }

		/// <summary>
		/// Requests status of battbytes connected to the gateway
		/// </summary>
	    public async Task<GatewayResult> GetStatus(CancellationToken cancellationToken, int timeoutSeconds = 30)
	    {
		    var statusRequestPacket = new StatusRequestPacket();
		    var result = await SendPacket(statusRequestPacket, cancellationToken, timeoutSeconds);
		    return result;
	    }

		/// <summary>
		/// Sets the whitelist on the gateway via the BattBytes connected to the gateway
		/// </summary>
		public async Task<GatewayResult> SetWhiteList(List<BattByteInfo> battBytes, CancellationToken cancellationToken, int timeoutSeconds = 30)
	    {
		    var packet = new WhitelistPacket(WhitelistPacket.OperationMode.Set, battBytes);
		    var result = await SendPacket(packet, cancellationToken, timeoutSeconds);
		    return result;
	    }

		/// <summary>
		/// Adds to the whitelist on the gateway via the BattBytes connected to the gateway
		/// </summary>
		public async Task<GatewayResult> AddWhiteList(List<BattByteInfo> battBytes, CancellationToken cancellationToken, int timeoutSeconds = 30)
	    {
		    var packet = new WhitelistPacket(WhitelistPacket.OperationMode.Add, battBytes);
		    var result = await SendPacket(packet, cancellationToken, timeoutSeconds);
		    return result;
	    }

		/// <summary>
		/// Removes one or more BattBytes from the whitelist on the gateway via the BattBytes connected to the gateway
		/// </summary>
		public async Task<GatewayResult> RemoveWhiteList(List<BattByteInfo> battBytes, CancellationToken cancellationToken, int timeoutSeconds = 30)
	    {
		    var packet = new WhitelistPacket(WhitelistPacket.OperationMode.Remove, battBytes);
		    var result = await SendPacket(packet, cancellationToken, timeoutSeconds);
		    return result;
	    }


		/// <summary>
		/// Sets modem configuration to configure the gateway on a network
		/// </summary>
		public async Task<GatewayResult> SetModemConfiguration(ModemConfigurationInfo modemConfigurationInfo, CancellationToken cancellationToken, int timeoutSeconds = 30)
		{
			_logWriter?.Log("SetModemConfiguration Start", LogLevel.Debug);
		    var packet = new ModemSettingsPacket(ModemSettingsPacket.OperationMode.Set, modemConfigurationInfo);
		    var result = await SendPacket(packet, cancellationToken, timeoutSeconds);
			_logWriter?.Log("SetModemConfiguration Done", LogLevel.Debug);
			return result;
	    }

		/// <summary>
		/// Tell gateway to send back its current modem configuration
		/// </summary>
	    public async Task<GatewayResult> GetModemConfiguration(CancellationToken cancellationToken, int timeoutSeconds = 30)
	    {
		    _logWriter?.Log("GetModemConfiguration Start", LogLevel.Debug);
		    var packet = new ModemSettingsPacket(ModemSettingsPacket.OperationMode.Get, null);
		    _logWriter?.Log("GetModemConfiguration Done", LogLevel.Debug);
			var result = await SendPacket(packet, cancellationToken, timeoutSeconds);
		    return result;
	    }

		/// <summary>
		/// Unsubscribes before disposing TerminalIO, so no more UART data reaches the parser.
		/// </summary>
		public void Dispose()
	    {
		    _connectionStateDisposable?.Dispose();
		    _uartDataDisposable?.Dispose();
		    _terminalIo?.Dispose();
	    }

		/// <summary>
		/// Write Packet out to the gateway, and waits for a reply. The reply if any, is returned in a GatewayResult.GetPacket()<packetType>()
		/// </summary>
		public async Task<GatewayResult> SendPacket(IPacket outBoundPacket, CancellationToken cancellationToken, int timeoutSeconds = 30)
		{
			_logWriter?.Log("SendPacket Start", LogLevel.Verbose);
		    // One token covers caller cancel, disconnect and, once the write is done, the reply
		    // timeout.
		    var linkedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disconnectedCancellationTokenSource.Token);
			// New completion source for each request. Any reply parsed before this point went to
			// the previous one.
			_dataTaskCompletionSource = new TaskCompletionSource<Packet.Packet>();
			// Cancellation completes the wait as cancelled. AwaitResult then yields null and the
			// result is unsuccessful.
			var registration = linkedCancellationTokenSource.Token.Register(() =>
			{
				_logWriter?.Log("SendPacket Cancelled", LogLevel.Debug);;
				_dataTaskCompletionSource.TrySetCanceled();
			});

			var result = false;
			try
			{
				// The write gets its own timeoutSeconds, and the reply timeout starts only after
				// it. With the default 30, the call can take up to about 60 seconds.
				result = await _terminalIo.WriteUartData(outBoundPacket.ToBytes(), linkedCancellationTokenSource.Token, timeoutSeconds);
			}
			catch (Exception e)
			{
				registration.Dispose();
				_logWriter?.Log("WriteUardData error", e, LogLevel.Error);
			}

			if (!result)
			{
				registration.Dispose();
				return new GatewayResult(false);
			}

		    linkedCancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
			var packet = await AwaitResult();
			registration.Dispose();
			// A CRC or deserialization failure reaches here as an ErrorCodeException on the task.
			// It is reported as that error code, not as a plain failure.
			if (_dataTaskCompletionSource.Task.Exception?.GetBaseException() is ErrorCodeException errorCodeException)
				return new GatewayResult(errorCodeException.ErrorCode);
			// A NAK counts as failure, but the packet is still returned so the caller can read it.
			var sucess = packet != null && packet as NotAcknowledgedPacket == null;
			_logWriter?.Log("SendPacket Done", LogLevel.Verbose);
			return new GatewayResult(sucess, packet);
		}
        
		/// <summary>
		/// Returns null when the wait is cancelled or faulted. Callers tell these apart by
		/// inspecting the task's exception.
		/// </summary>
		private async Task<Packet.Packet> AwaitResult()
	    {
			_logWriter?.Log("AwaitResult start", LogLevel.Verbose);
		    Packet.Packet packet = null;
			try
			{
				packet = await _dataTaskCompletionSource.Task;
			    _logWriter?.Log("AwaitResult done", LogLevel.Debug);
		    }
			catch (Exception e)
			{
				_logWriter?.Log("AwaitResult failed", e, LogLevel.Debug);
			}

		    return packet;
	    }

	    /// <summary>
	    /// Called when new data is received from gateway, so it can be parsed into a packet and returned to caller of SendPacket
	    /// </summary>
	    private void DateReceived(byte[] bytes)
		{
		    var gatewayResult = GetPacket(bytes);
		    if (gatewayResult == null)
			    return;

		    // A parse error faults the pending wait with its error code. The TrySetResult that
		    // follows has no effect on a task that is already completed.
		    if (!gatewayResult.Success)
		    {
			    _dataTaskCompletionSource.TrySetException(new ErrorCodeException(gatewayResult.GatewayErrorCode));
		    }
		    try
		    {
				_dataTaskCompletionSource.TrySetResult(gatewayResult.Packet);
		    }
		    catch (Exception e)
		    {
			    _logWriter?.Log("EXCEPTION IN SETRESULT!!!" + e.Message, LogLevel.Error);
		    }
	    }

	    /// <summary>
	    /// Parses a Gateway packet from an array of bytes, handling partial packets and/or packet buffering
	    /// </summary>
	    public GatewayResult GetPacket(byte[] bytes)
	    {
		    _logWriter.Log($"Recieved {bytes.Length} bytes", LogLevel.Verbose);
			_recievedBuffer.AddRange(bytes);

		    if (_recievedBuffer.Count < 10) // 4 header + 4 crc + 2 packet length, always smaller than a packet
			    return null;

		    var startPosition = -1;
		    // Stops where fewer than 10 bytes remain, so the CRC and length reads below stay in
		    // range.
		    for (var i = 0; i <= _recievedBuffer.Count - 10; i++)
		    {
			    if (_recievedBuffer[i] == 0x02
			        && _recievedBuffer[i + 1] == 0xa6
			        && _recievedBuffer[i + 2] == 0x5e
			        && _recievedBuffer[i + 3] == 0x85)
			    {
				    startPosition = i;
					break;

				}
			}

		    if (startPosition == -1)
			    return null;

			// Frame layout is a 4-byte header, a 4-byte big-endian CRC, a 2-byte big-endian
			// length, then that many bytes of UTF-8 JSON. For example, length 0x0012 = 18 gives a
			// 28-byte frame.
			var recievedBufferArray = _recievedBuffer.ToArray();
		    var crcArray = new ArraySegment<byte>(recievedBufferArray, startPosition + 4, 4).ToArray();
			var lengthArray = new ArraySegment<byte>(recievedBufferArray, startPosition + 8, 2).ToArray();
		    // Wire fields are big-endian. Reversing them matches BitConverter on little-endian
		    // hosts.
		    Array.Reverse(crcArray);
			Array.Reverse(lengthArray);
			var packetCrc = BitConverter.ToInt32(crcArray, 0);
		    var packetLength = BitConverter.ToUInt16(lengthArray, 0);
		    // The bytes after the length field must cover the whole payload. Otherwise wait for
		    // more data.
		    if (packetLength > _recievedBuffer.Count - startPosition - 10)
		    {
			    _recievedBuffer.RemoveRange(0, startPosition); // if recieved a partial packet, or the length is incorrectly large, and wrong length, then get rid of all data up to the packet header
			    return null;
		    }

		    // The CRC covers the 2-byte length field plus the payload, hence the start at +8 and
		    // the count of length + 2.
		    var packetArray = new ArraySegment<byte>(recievedBufferArray, startPosition + 8, packetLength + 2).ToArray();
		    var crc32 = new Crc32C();
		    var crcHash = BitConverter.ToInt32(crc32.ComputeHash(packetArray), 0);
		    if (crcHash != packetCrc)
		    {
			    _recievedBuffer.RemoveRange(0, startPosition + packetLength + 10); // discard the corrupt packet, else every later receive parses it again
			    return new GatewayResult(ErrorCode.PacketCrcError);
			}

		    var jsonString = Encoding.UTF8.GetString(packetArray, 2, packetArray.Length - 2); // start +2, skip length prefix, don't want to decode it as a char, as it will be wrong
		    _recievedBuffer.RemoveRange(0, startPosition + packetLength + 10); // discard parsed packet and reset buffer to start after parsed packet

		    Packet.Packet packet = null;
		    try
		    {
			    packet = DeserializePacket(jsonString);
			}
		    catch (ErrorCodeException e)
		    {
			    // A deserialization error becomes a failed result carrying its code. DateReceived
			    // turns it into a faulted wait.
			    return new GatewayResult(e.ErrorCode);
		    }

		    return new GatewayResult(packet);
	    }

	    /// <summary>
	    /// Deserializes twice. First into the base Packet to read Type, then into the mapped
	    /// derived class so its own fields get filled.
	    /// </summary>
	    public Packet.Packet DeserializePacket(string jsonString)
	    {
		    Packet.Packet packet;
		    try
		    {
			    packet = JsonConvert.DeserializeObject<Packet.Packet>(jsonString); //  get type of packet so we know how to parse it into the correct derived type
			}
		    catch (Exception e)
		    {
			    throw new ErrorCodeException(ErrorCode.DeserializePacketFailed, e.Message);
		    }
			
		    Type packetType = null;
		    if (!_packetTypeLookup.TryGetValue(packet.Type, out packetType))
		    {
			    throw new ErrorCodeException(ErrorCode.DeserializePacketFailedInvalidPacketType, packet.Type);
		    }

		    try
		    {
				packet = (Packet.Packet)JsonConvert.DeserializeObject(jsonString, packetType);
			}
		    catch (Exception e)
		    {
				throw new ErrorCodeException(ErrorCode.DeserializePacketFailed, e.Message);
		    }

		    return packet;
	    }

	    /// <summary>
		/// Sends the authentication response computed from the challenge key and the serial number, and waits for the gateway's reply
		/// </summary>
		public async Task<GatewayResult> SendKeyResponse(string key, string serialNumber, CancellationToken cancellationToken, int timeoutSeconds = 30)
		{
		    // Unlike SendPacket, the completion source is cancelled only through a registration
		    // made after the write. A cancel during the write only aborts the write itself.
		    var linkedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disconnectedCancellationTokenSource.Token);
			_dataTaskCompletionSource = new TaskCompletionSource<Packet.Packet>();

		    _logWriter.Log($"SendKeyResponse: {key} Begin", LogLevel.Verbose);

		    byte[] hmacPacket;
		    try
		    {
			    // HMAC keyed with the UTF-8 challenge key over the UTF-8 serial number. The digest
			    // is sent as uppercase hex without dashes, for example bytes 0A 1B become "0A1B".
			    var keyBytes = Encoding.UTF8.GetBytes(key);
			    var hmac = new Hmac(keyBytes);
			    var serialNumberBytes = Encoding.UTF8.GetBytes(serialNumber);
			    var hmacResult = hmac.ComputeHash(serialNumberBytes);

			    hmacPacket = new AuthenticationPacket(BitConverter.ToString(hmacResult).Replace("-", "")).ToBytes();
		    }
		    catch (Exception e)
		    {
			    _logWriter?.Log("Create auth result failed", e, LogLevel.Error);
			    return new GatewayResult(ErrorCode.SendKeyResponseFailed);
		    }

			var result = false;
			try
			{
				result = await _terminalIo.WriteUartData(hmacPacket, linkedCancellationTokenSource.Token, timeoutSeconds);
			}
			catch (Exception e)
			{
				_logWriter?.Log("Write failed", e, LogLevel.Error);
			}

			if (!result)
			    return new GatewayResult(ErrorCode.SendKeyResponseFailed);

		    // The reply timeout starts only after the write succeeds.
		    linkedCancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
			var registration = linkedCancellationTokenSource.Token.Register(() => _dataTaskCompletionSource.TrySetCanceled());
			var packet = await AwaitResult();
			registration.Dispose();

			{ // parse result and return it
				// Only an ACK is success. A NAK with AuthenticationFailed maps to its own error,
				// and any other reply or no reply maps to SendKeyResponseFailed.
				var ackPacket = packet as AckPacket;
				if (ackPacket == null)
				{
					var nakPacket = packet as NotAcknowledgedPacket;
					if (nakPacket == null)
						return new GatewayResult(ErrorCode.SendKeyResponseFailed, packet);

					if (nakPacket.ErrorCode == GatewayError.AuthenticationFailed)
						return new GatewayResult(ErrorCode.AuthenticationFailed);

					return new GatewayResult(ErrorCode.SendKeyResponseFailed, packet);
				}
			}

		    _logWriter.Log($"SendKeyResponse: {key} Complete", LogLevel.Verbose);
			return new GatewayResult(true);
		}




	}
}
