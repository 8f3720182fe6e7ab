namespace Torletro.RoutingServer {
	/// <summary>
	/// Members are unnumbered, so reordering them changes their values; Disconnected is zero and so
	/// is the default.
	/// </summary>
	public enum NetServerConnectionStatus {
		/// <summary>
		/// Attempting to connect to server(s) in network simulation
		/// </summary>
		Disconnected,

		/// <summary>
		/// Connections have been established within network simulator
		/// </summary>
		Established,

		/// <summary>
		/// Connections have been successfully made via network driver to remote peer
		/// </summary>
		Connected,

		/// <summary>
		/// Network connections are being shut down
		/// </summary>
		Killing
	}
}
