namespace BelnoRel.DLMS
{
    //-------------------- MEDIA COMMUNCATION -------------------
    public enum RSMediaType
    {
        Serial,
        Net,
    }

    // NET COMMUNICATION  PROTOCOL
    public enum RSNetProtocol
    {
        TCP,
        UDP,
    }

    /// <summary>
    /// HDLC adds link framing, while WRAPPER is meant for use over the network media.
    /// </summary>
    public enum RSInterfaceType
    {
        HDLC,
        WRAPPER,
    }

    //-------------------- AUTHENTICATION CONTROL -------------------
    public enum RSAuthenLevel
    {
        None,
        Low,
        High,
    }

    //-------------------- HDLC CONTROL -------------------
    public enum RSHDLC_TYPE
    {
        FDLMS_HDLC_TYPE_I = 0x01,    //info data
        /// <summary>
        /// Values 2 to 9 follow no bit layout of the frame control byte, so they must be mapped,
        /// not copied, to wire bytes.
        /// </summary>
        FDLMS_HDLC_TYPE_RR = 2,     // Receive ready
        FDLMS_HDLC_TYPE_RNR = 3,     // Receive not ready
        FDLMS_HDLC_TYPE_SNRM = 4,    // Switch normal response mode
        FDLMS_HDLC_TYPE_DISC = 5,    // Disconnect
        FDLMS_HDLC_TYPE_UA = 6,      // U-Frame, Acknowledge
        FDLMS_HDLC_TYPE_DM = 7,      // U-Frame, Disconnect Mode (disconnected, I am detached, try SNRM or DISC), no-request
        FDLMS_HDLC_TYPE_FRMR = 8,    // U-Frame Reject Frame (something wrong, state of device unknown - reinitilisation necessary)
        FDLMS_HDLC_TYPE_UI = 9,      // U-Frame, Information (request like SNRM detouched)
        /// <summary>
        /// Zero is kept for frames that match no known kind, so a default-initialised value reads
        /// as unknown.
        /// </summary>
        FDLMS_HDLC_TYPE_UNKNOWN = 0,
    }

    /// <summary>
    /// Values are the wire tags, so the gaps at 7, 8, 11, 14 and 19 must stay; 12 is listed after
    /// 13 but keeps its own tag.
    /// </summary>
    public enum RSDLMSDataType
    {
        DLMS_DATA_TYPE_NONE = 0,
        DLMS_DATA_TYPE_ARRAY = 1,
        DLMS_DATA_TYPE_STRUCTURE = 2,
        DLMS_DATA_TYPE_BOOLEAN = 3,
        DLMS_DATA_TYPE_BIT_STRING = 4,
        DLMS_DATA_TYPE_INT32 = 5,
        DLMS_DATA_TYPE_UINT32 = 6,
        DLMS_DATA_TYPE_OCTET_STRING = 9,
        DLMS_DATA_TYPE_STRING = 10,
        DLMS_DATA_TYPE_BINARY_CODED_DESIMAL = 13,
        DLMS_DATA_TYPE_STRING_UTF8 = 12,
        DLMS_DATA_TYPE_INT8 = 15,
        DLMS_DATA_TYPE_INT16 = 16,
        DLMS_DATA_TYPE_UINT8 = 17,
        DLMS_DATA_TYPE_UINT16 = 18,
        DLMS_DATA_TYPE_INT64 = 20,
        DLMS_DATA_TYPE_UINT64 = 21,
        DLMS_DATA_TYPE_ENUM = 22,
        DLMS_DATA_TYPE_FLOAT32 = 23,
        DLMS_DATA_TYPE_FLOAT64 = 24,
        DLMS_DATA_TYPE_DATETIME = 25,
        DLMS_DATA_TYPE_DATE = 26,
        DLMS_DATA_TYPE_TIME = 27,
    }
}
