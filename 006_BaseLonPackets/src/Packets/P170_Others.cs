namespace BaseLonPackets.Packets
{	
    public enum AddresType
    {
        //
        // Summary:
        //     Логический узел, определяемый номером подсети и номером узла в ней
        SubnetNode = 1,
        //
        // Summary:
        //     Логический узел, определяемый тэгом, назначенным ему в процессе конфигурирования
        Tag = 2,
        //
        // Summary:
        //     Логический узел, определяемый адресом группы
        BroadcastGroup = 3,
        //
        // Summary:
        //     Логический узел, определяемый идентификатором Neuron ID
        NeuronID = 4
    };

    /// <summary>
    /// Типы адреса передоваемые в адром блоке сообщения
    /// </summary>

// ReSharper disable InconsistentNaming
    public enum AddrType
// ReSharper restore InconsistentNaming
    {
        /// <summary>
        /// These values go into the address block as-is; the sequential members are 0 to 3, and the
        /// two special members have fixed codes.
        /// </summary>
        NI_UNASSIGNED = 0,   // Not assigned
        NI_SUBNET_NODE,      // Logical node defined by subnet/node address.
        NI_NEURON_ID,        // Logical node defined by a node's Neuron ID.
        NI_BROADCAST,        // Logical node defined by group address.

        /// <summary>
        /// Implicit and local addressing sit at fixed high codes apart from the sequential ones.
        /// </summary>
        NI_IMPLICIT = 0x7E,  // Use the first explicit addressing plan remaining in the Engine
                             // Adapter's network interface memory.
        NI_LOCAL = 0x7F      // special addressing for intrachip network variable connection.
    };

    /// <summary>
    /// Номера команд, передоваемые в адресном блоке сообщения 
    /// </summary>
    public enum CommandType
	{
		/// <summary>
		/// Codes 1 to 5 are direct adapter operations; the 0x10 range covers the configuration and
		/// status commands.
		/// </summary>
		ReadMem = 1,          // Read from memory
		WriteMem = 2,         // Write to memory
		SendPacket = 3,       // Send LON packet
		GetPacket = 4,        // Get LON packet from buffer (reply only)
		SetConfigParams = 5,  // Set communication parameters

		QueryDomain = 0x11,      // Queri Domain command
		UpdateDomain = 0x10,	  // Update domain
		UpdateConfigData = 0x12, // Update configuration data
		QueryConfigData = 0x13,  // Query configuration data
		RetrieveStatus = 0x14, //Retrieve status command
		ClearStatus = 0x15, // Clear status command
        UpdateAddress = 0x16, // We have to update address of the device
	}

    /// <summary>
	/// Message codes 
	/// </summary>
	public enum MessageCode : byte
	{
        /// <summary>
        /// Codes below 0x50 are adapter and utility messages; the NM_ ones from 0x51 upwards are
        /// standard network management codes. Each must fit in a byte.
        /// </summary>
        Tunnel = 31,
		FindKSG = 0x03,		// Find Key for secure device 
		/// <summary>
		/// Without this switch the adapter uses its normal buffer, limited to 162 bytes.
		/// </summary>
		SetBigBuffer = 0x04,	// Switch adapter to use big buffer (more then 162 bytes)
		Reset = 8,			// Call devece reset NodeUtil
        Read = 9,           // Read memory in node          
        Write = 10,         // Write data do NodeUtil
        Wink = 13,			// Flash led NodeUtil
        MemSet = 46,

        //
        // Standart messages
        //				
        NM_query_status = 0x51,             // Query status
        NM_clear_status = 0x53,             // Clear status                 	
		NM_query_id = 0x61,		//Query id message (0x61)
		NM_respond_to_query_id = 0x62,		//Respond to message (0x62)
		NM_update_domain = 0x63,		//Update domain message (0x63)
		NM_leave_domain = 0x64,		//Leave domain message (0x64)
		NM_update_address = 0x66,			//Update Address message (0x66)
		NM_query_nv_cnfg = 0x68,		//Query Standard ( NM_query_nv_cnfg ) message (0x68)		
        NM_query_domain = 0x6A,		//Query domain message (0x6A)
		NM_update_nv_cnfg = 0x6B,		//Update config parameters ( NM_update_nv_cnfg ) message (0x6B)		
        NM_set_node_mode = 0x6C, //Set Node Mode ( NM_set_node_mode ) message (0x6C)
        NM_query_cnfg = 0x6D,		//Query Standard X message (0x6D)
        NM_write_memory = 0x6E,		//Write memory message (0x6E)
        NM_checksum_recalc_request = 0x6F, ////Recalculate Checksum (0x6F)
		NM_wink = 0x70,		//Wink message (0x70)
		NM_query_si = 0x72,		//Network Variable Fetch & Network Variable Polling command (0x72)
        NM_nv_fetch = 0x73, // Poll network variable
        NM_service_pin = 0x7F,		//Service PIN message (0x7F)
	}

    /// <summary>
    /// Тип запроса domain(пакет QueryDomain)
    /// </summary>
    public enum EQueryIdSelection
    {
        /// <summary>
        /// Chooses which devices answer a query: unconfigured ones, selected ones, or those that
        /// are both.
        /// </summary>
        UNCONFIGURED = 0,
        SELECTED = 1,
        SELECTED_UNCONFIGURED = 2
    };

}
