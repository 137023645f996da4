/*
 * Turns numeric codes into display strings. Most arrays are read by direct position, so the code
 * itself is the index, the caller must keep it below the array's Length, and entries must stay in
 * numeric order with no gaps. Engineering units are the exception: their numbers are not
 * contiguous, so GetUnitText searches a number array and returns the string held at the same
 * position in a second, paired array.
 */
namespace BACnet 
{
    /// <summary>
    /// Only static members: arrays built once by their field initializers before first use, and one
    /// search method over two of them.
    /// </summary>
    public class Name
    {
        /// <summary>
        /// Finds unit_id in BACnetUnitId by linear scan and returns the engineering unit string at
        /// the same position. For example, unit_id 0 is found at position 3, whose string is "m2".
        /// Each call may compare against every entry before it gives up, and the result for an
        /// unknown number is the empty string, never null.
        /// </summary>
        public static string GetUnitText(ushort unit_id)
        {
            // The loop bound comes from the id array while the same index reads
            // BACNET_ENGINEERING_UNITS, so that array must be at least as long for the pairing to
            // hold.
            for (int i = 0; i < BACnetUnitId.Length; i++)
            {
                // The first match wins, so if a number appeared twice only the earlier position's
                // text would ever be returned. The ushort argument is widened to int for this
                // comparison, so the -1 entries can never be matched.
                if (BACnetUnitId[i] == unit_id) return BACNET_ENGINEERING_UNITS[i];
            }

            // An empty string rather than null lets callers concatenate the result without a
            // check, as the analog output's value formatting does, leaving just its separator.
            return "";
        }

        /// <summary>
        /// Short labels read by object type number used as the index: "AO" is at 1 and "TV" at 50.
        /// The order matches BACNET_OBJECT_TYPE_SUPPORTED entry for entry, so position 42 gives
        /// "DV" here and "DATE_VALUE" there. A number above 50 is past the end and throws
        /// IndexOutOfRangeException. Inside this class the simple name BACNET_OBJECT_TYPE means
        /// this array and hides the enumeration of the same name, so code added here that needs the
        /// enumeration must qualify it.
        /// </summary>
        public static string[] BACNET_OBJECT_TYPE = {
                                                        "AI", //     0 - BACNET_OBJECT_TYPE_ANALOG_INPUT
                                                        "AO", //     1 - BACNET_OBJECT_TYPE_ANALOG_OUTPUT 
                                                        "AV", //     2 - BACNET_OBJECT_TYPE_ANALOG_VALUE 
                                                        "BI", //     3 - BACNET_OBJECT_TYPE_BINARY_INPUT 
                                                        "BO", //     4 - BACNET_OBJECT_TYPE_BINARY_OUTPUT 
                                                        "BV", //     5 - BACNET_OBJECT_TYPE_BINARY_VALUE 
                                                        "CAL", //    6 - BACNET_OBJECT_TYPE_CALENDAR 
                                                        "COM", //    7 - BACNET_OBJECT_TYPE_COMMAND
                                                        "DEV", //    8 - BACNET_OBJECT_TYPE_DEVICE
                                                        "EE", //     9 - BACNET_OBJECT_TYPE_EVENT_ENROLLMENT
                                                        "FILE", //   10 - BACNET_OBJECT_TYPE_FILE 
                                                        "GROUP", //  11 - BACNET_OBJECT_TYPE_GROUP
                                                        "LOOP", //   12 - BACNET_OBJECT_TYPE_LOOP
                                                        "MI", //     13 - BACNET_OBJECT_TYPE_MULTI_STATE_INPUT 
                                                        "MO", //     14 - BACNET_OBJECT_TYPE_MULTI_STATE_OUTPUT 
                                                        "NC", //     15 - BACNET_OBJECT_TYPE_NOTIFICATION_CLASS
                                                        "PROG", //     16 - BACNET_OBJECT_TYPE_PROGRAM 
                                                        "SCHED", //    17 - BACNET_OBJECT_TYPE_SCHEDULE
                                                        "AVER", //    18 - BACNET_OBJECT_TYPE_AVERAGING 
                                                        "MSV", //    19 - BACNET_OBJECT_TYPE_MULTI_STATE_VALUE
                                                        "TL",    //    20 - BACNET_OBJECT_TYPE_TRENDLOG
                                                        "LSP",    //    21 - BACNET_OBJECT_TYPE_LIFE_SAFETY_POINT
                                                        "LSZ",    //    22 - BACNET_OBJECT_TYPE_LIFE_SAFETY_ZONE 
                                                        "ACC",    //    23 - BACNET_OBJECT_TYPE_ACCUMULATOR
                                                        "PC",    //    24 - BACNET_OBJECT_TYPE_PULSE_CONVERTER
                                                        "EL",    //    25 - BACNET_OBJECT_TYPE_EVENT_LOG 
                                                        "GG",    //    26 - BACNET_OBJECT_TYPE_GLOBAL_GROUP
                                                        "TLM",    //    27 - BACNET_OBJECT_TYPE_TRENDLOG_MULTIPLE 
                                                        "LC",    //    28 - BACNET_OBJECT_TYPE_LOAD_CONTROL 
                                                        "SV",    //    29 - BACNET_OBJECT_TYPE_STRUCTURED_VIEW 
                                                        "AD",    //    30 - BACNET_OBJECT_TYPE_ACCESS_DOOR 
                                                        "LO",    //    31 - BACNET_OBJECT_TYPE_LIGHTING_OUTPUT
                                                        "AC",    //    32 - BACNET_OBJECT_TYPE_ACCESS_CREDENTIAL 
                                                        "AP",    //    33 - BACNET_OBJECT_TYPE_ACCESS_POINT
                                                        "AR",    //    34 - BACNET_OBJECT_TYPE_ACCESS_RIGHTS 
                                                        "AU",    //    35 - BACNET_OBJECT_TYPE_ACCESS_USER 
                                                        "AZ",    //    36 - BACNET_OBJECT_TYPE_ACCESS_ZONE 
                                                        "CDI",    //    37 - BACNET_OBJECT_TYPE_CREDENTIAL_DATA_INPUT 
                                                        "NS",    //    38 - BACNET_OBJECT_TYPE_NETWORK_SECURITY 
                                                        "BSV",    //    39 - BACNET_OBJECT_TYPE_BITSTRING_VALUE 
                                                        "CHV",    //    40 - BACNET_OBJECT_TYPE_CHARACTERSTRING_VALUE 
                                                        "DPV", //    41 - BACNET_OBJECT_TYPE_DATE_PATTERN_VALUE 
                                                        "DV", //    42 - BACNET_OBJECT_TYPE_DATE_VALUE 
                                                        "DTPV", //    43 - BACNET_OBJECT_TYPE_DATETIME_PATTERN_VALUE 
                                                        "DTV", //    44 - BACNET_OBJECT_TYPE_DATETIME_VALUE 
                                                        "IV", //    45 - BACNET_OBJECT_TYPE_INTEGER_VALUE 
                                                        "LAV", //    46 - BACNET_OBJECT_TYPE_LARGE_ANALOG_VALUE 
                                                        "OSV", //    47 - BACNET_OBJECT_TYPE_OCTETSTRING_VALUE 
                                                        "PIV", //    48 - BACNET_OBJECT_TYPE_POSITIVE_INTEGER_VALUE 
                                                        "TPV", //    49 - BACNET_OBJECT_TYPE_TIME_PATTERN_VALUE 
                                                        "TV" //    50 - BACNET_OBJECT_TYPE_TIME_VALUE 
                                                    };

        /// <summary>
        /// One label per status bit: the label at position i belongs to the mask 1 &lt;&lt; i. A
        /// flags value of 0x06, which is 0x02 | 0x04, therefore reads as "FAULT" and "OVERRIDDEN".
        /// A display must test each bit and join the labels, because the flags value is not itself
        /// an index, and using 0x08 directly as one would run past the four entries.
        /// </summary>
        public static string[] BACNET_STATUS_FLAGS = {  "IN ALARM",  //        STATUS_FLAG_IN_ALARM = 0x01
                                                        "FAULT",    //        STATUS_FLAG_FAULT    = 0x02
                                                        "OVERRIDDEN",   //        STATUS_FLAG_OVERRIDDEN = 0x04
                                                        "OUT OF SERVICE"    //        STATUS_FLAG_OUT_OF_SERVICE = 0x08
                                                        };

        /// <summary>
        /// Reliability labels read by the reliability number itself, 0 to 13 with no gaps, so "OK"
        /// is 0 and "TRIPPED" is 13. A value of 14 or more has no entry and throws
        /// IndexOutOfRangeException, so a number received from a device must be checked against
        /// Length first.
        /// </summary>
        public static string[] BACNET_RELIABILITY = {
                                                        "OK", //       BOOL_RELIABILITY_NO_FAULT_DETECTED           = 0
                                                        "NO SENSOR",  //       BOOL_RELIABILITY_NO_SENSOR                   = 1 - not MultiState (Binary Input doesn t have such propert)
                                                        "OVER RANGE", //       BOOL_RELIABILITY_OVER_RANGE                  = 2
                                                        "UNDER RANGE",  //       BOOL_RELIABILITY_UNDER_RANGE                 = 3
                                                        "OPEN LOOP",  //       BOOL_RELIABILITY_OPEN_LOOP                   = 4 - was BOOL_RELIABILITY_LOOP_OPEN, numeric values not changed
                                                        "SHORTED LOOP",   //       BOOL_RELIABILITY_SHORTED_LOOP                = 5
                                                        "NO OUTPUT",  //       BOOL_RELIABILITY_NO_OUTPUT                   = 6 - not MultiState
                                                        "UNRELIABLE OTHER", //       BOOL_RELIABILITY_UNRELIABLE_OTHER            = 7
                                                        "PROCESS ERROR",  //       BOOL_RELIABILITY_PROCESS_ERROR               = 8
                                                        "MULTI STATE FAULT",   //    BOOL_RELIABILITY_MULTI_STATE_FAULT    = 9 - only MultiState
                                                        "CONFIGURATION ERROR",   //  BOOL_RELIABILITY_CONFIGURATION_ERROR  = 10 - as MULTI_STATE_FAULT
                                                        "MEMBER FAULT",  //  BOOL_RELIABILITY_MEMBER_FAULT         = 11
                                                        "COMMUNICATION FAILURE", //  BOOL_RELIABILITY_COMMUNICATION_FAILURE= 12
                                                        "TRIPPED"   //  BOOL_RELIABILITY_TRIPPED              = 13
                                                        };

        /// <summary>
        /// Six labels with no numbers written beside them; the status value is used as the
        /// position, so 0 gives "OPERATIONAL" and 5 "BACKUP IN PROGRESS". Inserting or reordering
        /// an entry changes the text shown for every later value, and anything above 5 throws.
        /// </summary>
        public static string[] BACNET_DEVICE_STATUS = {     
                                                            "OPERATIONAL",
                                                            "OPERATIONAL READ ONLY",
                                                            "DOWNLOAD REQUIRED",
                                                            "DOWNLOAD IN PROGRESS",
                                                            "NON OPERATIONAL",
                                                            "BACKUP IN PROGRESS"
                                                        };

        /// <summary>
        /// Event state labels read by state number, 0 to 4. Only these five values have text, and
        /// any higher number is past the end and throws when used as an index.
        /// </summary>
        public static string[] BACNET_EVENT_STATE = {
                                                         "NORMAL",//          EVENT_STATE_NORMAL       = 0,
                                                         "FAULT",//          EVENT_STATE_FAULT        = 1,
                                                         "OFFNORMAL",//          EVENT_STATE_OFFNORMAL    = 2,
                                                         "HIGH LIMIT",//          EVENT_STATE_HIGH_LIMIT   = 3,
                                                         "LOW LIMIT",//          EVENT_STATE_LOW_LIMIT    = 4,
                                                    };

        /// <summary>
        /// Abort reason texts indexed by reason number. The last entry, at 5, is the count marker
        /// itself, so a reason of 5 still finds a string instead of throwing, while 6 and above
        /// throw IndexOutOfRangeException.
        /// </summary>
        public static string[] BACNET_ABORT_REASON = {//         ABORT_REASON_OTHER = 0,
                                                      "ABORT_REASON_OTHER",
                                                    //         ABORT_REASON_BUFFER_OVERFLOW = 1,
                                                      "ABORT_REASON_BUFFER_OVERFLOW",
                                                    //         ABORT_REASON_INVALID_APDU_IN_THIS_STATE = 2,
                                                      "ABORT_REASON_INVALID_APDU_IN_THIS_STATE",
                                                    //         ABORT_REASON_PREEMPTED_BY_HIGHER_PRIORITY_TASK = 3,
                                                       "ABORT_REASON_PREEMPTED_BY_HIGHER_PRIORITY_TASK",
                                                    //         ABORT_REASON_SEGMENTATION_NOT_SUPPORTED = 4,
                                                      "ABORT_REASON_SEGMENTATION_NOT_SUPPORTED",// = 4,
                                                    //         MAX_BACNET_ABORT_REASON = 5
                                                      "MAX_BACNET_ABORT_REASON"
                                                };

        /// <summary>
        /// Reject reason texts indexed by reason number, 0 to 9, with the count marker at 10. A
        /// value of 10 therefore still finds text, and 11 or more throws.
        /// </summary>
        public static string[] BACNET_REJECT_REASON = { //   REJECT_REASON_OTHER = 0,
                                                        "REJECT_REASON_OTHER",
                                                    //  REJECT_REASON_BUFFER_OVERFLOW = 1,
                                                        "REJECT_REASON_BUFFER_OVERFLOW",
                                                    //  REJECT_REASON_INCONSISTENT_PARAMETERS = 2,
                                                        "REJECT_REASON_INCONSISTENT_PARAMETERS",
                                                    //  REJECT_REASON_INVALID_PARAMETER_DATA_TYPE = 3,
                                                        "REJECT_REASON_INVALID_PARAMETER_DATA_TYPE",
                                                    //  REJECT_REASON_INVALID_TAG         = 4,
                                                        "REJECT_REASON_INVALID_TAG",
                                                    //  REJECT_REASON_MISSING_REQUIRED_PARAMETER = 5,
                                                        "REJECT_REASON_MISSING_REQUIRED_PARAMETER",
                                                    //  REJECT_REASON_PARAMETER_OUT_OF_RANGE = 6,
                                                        "REJECT_REASON_PARAMETER_OUT_OF_RANGE",
                                                    //  REJECT_REASON_TOO_MANY_ARGUMENTS  = 7,
                                                        "REJECT_REASON_TOO_MANY_ARGUMENTS",
                                                    //  REJECT_REASON_UNDEFINED_ENUMERATION = 8,
                                                        "REJECT_REASON_UNDEFINED_ENUMERATION",
                                                    //  REJECT_REASON_UNRECOGNIZED_SERVICE = 9,
                                                        "REJECT_REASON_UNRECOGNIZED_SERVICE",
                                                    //  MAX_BACNET_REJECT_REASON= 10
                                                        "MAX_BACNET_REJECT_REASON"
                                                        };

        /// <summary>
        /// Error class texts indexed by class number, 0 to 7, with the count marker at 8, so the
        /// only valid indexes are 0 through 8.
        /// </summary>
        public static string[] BACNET_ERROR_CLASS = {  // ERROR_CLASS_DEVICE = 0,
                                                        "ERROR_CLASS_DEVICE",//  ERROR_CLASS_DEVICE = 0,
                                                    // ERROR_CLASS_OBJECT = 1,
                                                        "ERROR_CLASS_OBJECT",
                                                    // ERROR_CLASS_PROPERTY = 2,
                                                        "ERROR_CLASS_PROPERTY",
                                                    // ERROR_CLASS_RESOURCES = 3,
                                                        "ERROR_CLASS_RESOURCES",
                                                    // ERROR_CLASS_SECURITY = 4,
                                                        "ERROR_CLASS_SECURITY",
                                                    // ERROR_CLASS_SERVICES = 5,
                                                        "ERROR_CLASS_SERVICES",
                                                    // ERROR_CLASS_VT = 6,
                                                        "ERROR_CLASS_VT",
                                                    // ERROR_CLASS_COMMUNICATION = 7,
                                                        "ERROR_CLASS_COMMUNICATION",
                                                    // MAX_BACNET_ERROR_CLASS = 8
                                                        "MAX_BACNET_ERROR_CLASS"
                                                        };

        /// <summary>
        /// Error code texts indexed by the code itself, with no search. Each string sits at the
        /// position given in the comment above it, codes 0 to 83 followed by the count marker at
        /// 84. Inserting or dropping one entry would shift the text of every later code, and codes
        /// above 84 throw IndexOutOfRangeException.
        /// </summary>
        public static string[] BACNET_ERROR_CODE = {   // ERROR_CODE_OTHER = 0,
                                                        "ERROR_CODE_OTHER",
                                                    // ERROR_CODE_AUTHENTICATION_FAILED = 1,
                                                        "ERROR_CODE_AUTHENTICATION_FAILED",
                                                    // ERROR_CODE_CONFIGURATION_IN_PROGRESS = 2,
                                                        "ERROR_CODE_CONFIGURATION_IN_PROGRESS",
                                                    // ERROR_CODE_DEVICE_BUSY = 3,
                                                        "ERROR_CODE_DEVICE_BUSY",
                                                    // ERROR_CODE_DYNAMIC_CREATION_NOT_SUPPORTED = 4,
                                                        "ERROR_CODE_DYNAMIC_CREATION_NOT_SUPPORTED",
                                                    // ERROR_CODE_FILE_ACCESS_DENIED = 5,
                                                        "ERROR_CODE_FILE_ACCESS_DENIED",
                                                    // ERROR_CODE_INCOMPATIBLE_SECURITY_LEVELS = 6,
                                                        "ERROR_CODE_INCOMPATIBLE_SECURITY_LEVELS",
                                                    // ERROR_CODE_INCONSISTENT_PARAMETERS = 7,
                                                        "ERROR_CODE_INCONSISTENT_PARAMETERS",
                                                    // ERROR_CODE_INCONSISTENT_SELECTION_CRITERION = 8,
                                                        "ERROR_CODE_INCONSISTENT_SELECTION_CRITERION",
                                                    // ERROR_CODE_INVALID_DATA_TYPE = 9,
                                                        "ERROR_CODE_INVALID_DATA_TYPE",
                                                    // ERROR_CODE_INVALID_FILE_ACCESS_METHOD = 10,
                                                        "ERROR_CODE_INVALID_FILE_ACCESS_METHOD",
                                                    // ERROR_CODE_INVALID_FILE_START_POSITION = 11,
                                                        "ERROR_CODE_ERROR_CODE_INVALID_FILE_START_POSITION",
                                                    // ERROR_CODE_INVALID_OPERATOR_NAME = 12,
                                                        "ERROR_CODE_INVALID_OPERATOR_NAME",
                                                    // ERROR_CODE_INVALID_PARAMETER_DATA_TYPE = 13,
                                                        "ERROR_CODE_INVALID_PARAMETER_DATA_TYPE",
                                                    // ERROR_CODE_INVALID_TIME_STAMP = 14,
                                                        "ERROR_CODE_INVALID_TIME_STAMP",
                                                    // ERROR_CODE_KEY_GENERATION_ERROR = 15,
                                                        "ERROR_CODE_KEY_GENERATION_ERROR",
                                                    // ERROR_CODE_MISSING_REQUIRED_PARAMETER = 16,
                                                        "ERROR_CODE_MISSING_REQUIRED_PARAMETER",
                                                    // ERROR_CODE_NO_OBJECTS_OF_SPECIFIED_TYPE = 17,
                                                        "ERROR_CODE_NO_OBJECTS_OF_SPECIFIED_TYPE",
                                                    // ERROR_CODE_NO_SPACE_FOR_OBJECT = 18,
                                                        "ERROR_CODE_NO_SPACE_FOR_OBJECT",
                                                    // ERROR_CODE_NO_SPACE_TO_ADD_LIST_ELEMENT = 19,
                                                        "ERROR_CODE_NO_SPACE_TO_ADD_LIST_ELEMENT",
                                                    // ERROR_CODE_NO_SPACE_TO_WRITE_PROPERTY = 20,
                                                        "ERROR_CODE_NO_SPACE_TO_WRITE_PROPERTY",
                                                    // ERROR_CODE_NO_VT_SESSIONS_AVAILABLE = 21,
                                                        "ERROR_CODE_NO_VT_SESSIONS_AVAILABLE",
                                                    // ERROR_CODE_PROPERTY_IS_NOT_A_LIST = 22,
                                                        "ERROR_CODE_PROPERTY_IS_NOT_A_LIST",
                                                    // ERROR_CODE_OBJECT_DELETION_NOT_PERMITTED = 23,
                                                        "ERROR_CODE_OBJECT_DELETION_NOT_PERMITTED",
                                                    // ERROR_CODE_OBJECT_IDENTIFIER_ALREADY_EXISTS = 24,
                                                        "ERROR_CODE_OBJECT_IDENTIFIER_ALREADY_EXISTS",
                                                    // ERROR_CODE_OPERATIONAL_PROBLEM = 25,
                                                        "ERROR_CODE_OPERATIONAL_PROBLEM",
                                                    // ERROR_CODE_PASSWORD_FAILURE = 26,
                                                        "ERROR_CODE_PASSWORD_FAILURE",
                                                    // ERROR_CODE_READ_ACCESS_DENIED = 27,
                                                        "ERROR_CODE_READ_ACCESS_DENIED",
                                                    // ERROR_CODE_SECURITY_NOT_SUPPORTED = 28,
                                                        "ERROR_CODE_SECURITY_NOT_SUPPORTED",
                                                    // ERROR_CODE_SERVICE_REQUEST_DENIED = 29,
                                                        "ERROR_CODE_SERVICE_REQUEST_DENIED",
                                                    // ERROR_CODE_TIMEOUT = 30,
                                                        "ERROR_CODE_TIMEOUT",
                                                    // ERROR_CODE_UNKNOWN_OBJECT = 31,
                                                        "ERROR_CODE_UNKNOWN_OBJECT",
                                                    // ERROR_CODE_UNKNOWN_PROPERTY = 32,
                                                        "ERROR_CODE_UNKNOWN_PROPERTY",
                                                    // ERROR_CODE_RESERVED1 = 33,
                                                        "ERROR_CODE_RESERVED1",
                                                    // ERROR_CODE_UNKNOWN_VT_CLASS = 34,
                                                        "ERROR_CODE_UNKNOWN_VT_CLASS",
                                                    // ERROR_CODE_UNKNOWN_VT_SESSION = 35,
                                                        "ERROR_CODE_UNKNOWN_VT_SESSION",
                                                    // ERROR_CODE_UNSUPPORTED_OBJECT_TYPE = 36,
                                                        "ERROR_CODE_UNSUPPORTED_OBJECT_TYPE",
                                                    // ERROR_CODE_VALUE_OUT_OF_RANGE = 37,
                                                        "ERROR_CODE_VALUE_OUT_OF_RANGE",
                                                    // ERROR_CODE_VT_SESSION_ALREADY_CLOSED = 38,
                                                        "ERROR_CODE_VT_SESSION_ALREADY_CLOSED",
                                                    // ERROR_CODE_VT_SESSION_TERMINATION_FAILURE = 39,
                                                        "ERROR_CODE_VT_SESSION_TERMINATION_FAILURE",
                                                    // ERROR_CODE_WRITE_ACCESS_DENIED = 40,
                                                        "ERROR_CODE_WRITE_ACCESS_DENIED",
                                                    // ERROR_CODE_CHARACTER_SET_NOT_SUPPORTED = 41,
                                                        "ERROR_CODE_CHARACTER_SET_NOT_SUPPORTED",
                                                    // ERROR_CODE_INVALID_ARRAY_INDEX = 42,
                                                        "ERROR_CODE_INVALID_ARRAY_INDEX",
                                                    // ERROR_CODE_COV_SUBSCRIPTION_FAILED = 43,
                                                        "ERROR_CODE_COV_SUBSCRIPTION_FAILED",
                                                    // ERROR_CODE_NOT_COV_PROPERTY = 44,
                                                        "ERROR_CODE_NOT_COV_PROPERTY",
                                                    // ERROR_CODE_OPTIONAL_FUNCTIONALITY_NOT_SUPPORTED = 45,
                                                        "ERROR_CODE_OPTIONAL_FUNCTIONALITY_NOT_SUPPORTED",
                                                    // ERROR_CODE_INVALID_CONFIGURATION_DATA = 46,
                                                        "ERROR_CODE_INVALID_CONFIGURATION_DATA",
                                                    // ERROR_CODE_DATATYPE_NOT_SUPPORTED = 47,
                                                        "ERROR_CODE_DATATYPE_NOT_SUPPORTED",
                                                    // ERROR_CODE_DUPLICATE_NAME = 48,
                                                        "ERROR_CODE_DUPLICATE_NAME",
                                                    // ERROR_CODE_DUPLICATE_OBJECT_ID = 49,
                                                        "ERROR_CODE_DUPLICATE_OBJECT_ID",
                                                    // ERROR_CODE_PROPERTY_IS_NOT_AN_ARRAY = 50,
                                                        "ERROR_CODE_PROPERTY_IS_NOT_AN_ARRAY",
                                                    // ERROR_CODE_ABORT_BUFFER_OVERFLOW = 51,
                                                        "ERROR_CODE_ABORT_BUFFER_OVERFLOW",
                                                    // ERROR_CODE_ABORT_INVALID_APDU_IN_THIS_STATE = 52,
                                                        "ERROR_CODE_ABORT_INVALID_APDU_IN_THIS_STATE",
                                                    // ERROR_CODE_ABORT_PREEMPTED_BY_HIGHER_PRIORITY_TASK = 53,
                                                        "ERROR_CODE_ABORT_PREEMPTED_BY_HIGHER_PRIORITY_TASK",
                                                    // ERROR_CODE_ABORT_SEGMENTATION_NOT_SUPPORTED = 54,
                                                        "ERROR_CODE_ABORT_SEGMENTATION_NOT_SUPPORTED",
                                                    // ERROR_CODE_ABORT_PROPRIETARY = 55,
                                                        "ERROR_CODE_ABORT_PROPRIETARY",
                                                    // ERROR_CODE_ABORT_OTHER = 56,
                                                        "ERROR_CODE_ABORT_OTHER",
                                                    // ERROR_CODE_INVALID_TAG = 57,
                                                        "ERROR_CODE_INVALID_TAG",
                                                    // ERROR_CODE_NETWORK_DOWN = 58,
                                                        "ERROR_CODE_NETWORK_DOWN",
                                                    // ERROR_CODE_REJECT_BUFFER_OVERFLOW = 59,
                                                        "ERROR_CODE_REJECT_BUFFER_OVERFLOW",
                                                    // ERROR_CODE_REJECT_INCONSISTENT_PARAMETERS = 60,
                                                        "ERROR_CODE_REJECT_INCONSISTENT_PARAMETERS",
                                                    // ERROR_CODE_REJECT_INVALID_PARAMETER_DATA_TYPE = 61,
                                                        "ERROR_CODE_REJECT_INVALID_PARAMETER_DATA_TYPE",
                                                    // ERROR_CODE_REJECT_INVALID_TAG = 62,
                                                        "ERROR_CODE_REJECT_INVALID_TAG",
                                                    // ERROR_CODE_REJECT_MISSING_REQUIRED_PARAMETER = 63,
                                                        "ERROR_CODE_REJECT_MISSING_REQUIRED_PARAMETER",
                                                    // ERROR_CODE_REJECT_PARAMETER_OUT_OF_RANGE = 64,
                                                        "ERROR_CODE_REJECT_PARAMETER_OUT_OF_RANGE",
                                                    // ERROR_CODE_REJECT_TOO_MANY_ARGUMENTS = 65,
                                                        "ERROR_CODE_REJECT_TOO_MANY_ARGUMENTS",
                                                    // ERROR_CODE_REJECT_UNDEFINED_ENUMERATION = 66,
                                                        "ERROR_CODE_REJECT_UNDEFINED_ENUMERATION",
                                                    // ERROR_CODE_REJECT_UNRECOGNIZED_SERVICE = 67,
                                                        "ERROR_CODE_REJECT_UNRECOGNIZED_SERVICE",
                                                    // ERROR_CODE_REJECT_PROPRIETARY = 68,
                                                        "ERROR_CODE_REJECT_PROPRIETARY",
                                                    // ERROR_CODE_REJECT_OTHER = 69,
                                                        "ERROR_CODE_REJECT_OTHER",
                                                    // ERROR_CODE_UNKNOWN_DEVICE = 70,
                                                        "ERROR_CODE_UNKNOWN_DEVICE",
                                                    // ERROR_CODE_UNKNOWN_ROUTE = 71,
                                                        "ERROR_CODE_UNKNOWN_ROUTE",
                                                    // ERROR_CODE_VALUE_NOT_INITIALIZED = 72,
                                                        "ERROR_CODE_VALUE_NOT_INITIALIZED",
                                                    // ERROR_CODE_INVALID_EVENT_STATE = 73,
                                                        "ERROR_CODE_INVALID_EVENT_STATE",
                                                    // ERROR_CODE_NO_ALARM_CONFIGURED = 74,
                                                        "ERROR_CODE_NO_ALARM_CONFIGURED",
                                                    // ERROR_CODE_LOG_BUFFER_FULL = 75,
                                                        "ERROR_CODE_LOG_BUFFER_FULL",
                                                    // ERROR_CODE_LOGGED_VALUE_PURGED = 76,
                                                        "ERROR_CODE_LOGGED_VALUE_PURGED",
                                                    // ERROR_CODE_NO_PROPERTY_SPECIFIED = 77,
                                                        "ERROR_CODE_NO_PROPERTY_SPECIFIED",
                                                    // ERROR_CODE_NOT_CONFIGURED_FOR_TRIGGERED_LOGGING = 78,
                                                        "ERROR_CODE_NOT_CONFIGURED_FOR_TRIGGERED_LOGGING",
                                                    // ERROR_CODE_UNKNOWN_SUBSCRIPTION = 79,
                                                        "ERROR_CODE_UNKNOWN_SUBSCRIPTION",
                                                    // ERROR_CODE_PARAMETER_OUT_OF_RANGE = 80,
                                                        "ERROR_CODE_PARAMETER_OUT_OF_RANGE",
                                                    // ERROR_CODE_UNKNOWN_FILE_SIZE = 81,
                                                        "ERROR_CODE_UNKNOWN_FILE_SIZE",
                                                    // ERROR_CODE_BUSY = 82,
                                                        "ERROR_CODE_BUSY",
                                                    // ERROR_CODE_COMMUNICATION_DISABLED = 83,
                                                        "ERROR_CODE_COMMUNICATION_DISABLED",
                                                    // MAX_BACNET_ERROR_CODE = 84
                                                        "MAX_BACNET_ERROR_CODE"
                                                    }; 


        /// <summary>
        /// Unit strings in the order paired with BACnetUnitId, not in unit number order: the text
        /// at position i belongs to the number stored at position i there. For example, position 0
        /// holds an empty string and is paired with -1, so GetUnitText never returns it. Adding a
        /// unit means inserting its string here and its number at the same position there, or every
        /// later pairing shifts by one.
        /// </summary>
        public static string[] BACNET_ENGINEERING_UNITS = {  
                                                        "","m / s2","","m2","cm2","ft2",
                                                        "\"2","","Currency1","Currency2",
                                                        "Currency3","Currency4","Currency5","Currency6",
                                                        "Currency7","Currency8","Currency9","Currency10",
                                                        "","mA","A","A / m","A / m2",
                                                        "A * m2","F","H",
                                                        "Ω","Ω * m","mΩ","kΩ",
                                                        "MΩ","S","S / m", "T",
                                                        "V","mV","kV","MV",
                                                        "VA","kVA","MVA","var",
                                                        "kvar","Mvar","V / K","V / m",
                                                        "° phase","Fp","Wb","",
                                                        "J","kJ","kJ / kg","MJ",
                                                        "Wh","kWh","MWh","Btu",
                                                        "kBtu","MBtu","thm","t * h",
                                                        "","J / kg dry air","KJ / kg dry air","MJ / kg dry air",
                                                        "Btu / £ dry air","Btu / £","","J / °K",
                                                        "kJ / °K","MJ / °K","J / k°K","",
                                                        "N","","cycle / h","cycle / min",
                                                        "Hz","kHz","MHz","/ h",
                                                        "","g water / kg dry air","% relative","",
                                                        "mm","cm","m","\"",
                                                        "ft","","cd","cd / m2",
                                                        "W / ft2","W / m2","lm","lx",
                                                        "ft * C","","kg","£",
                                                        "t","","g / s","g / min",
                                                        "kg / s","kg / min","kg / h","£ / s",
                                                        "£ / min","£ / h","t / h","",
                                                        "mW","W","kW","MW",
                                                        "Btu / h","kBtu / h","HP","TR",
                                                        "","P","hP","kP",
                                                        "mBar","Bar","£ / \"2","cm water",
                                                       "\" water","mm * Hg","cm * Hg","\" * Hg",
                                                        "","°C","°K","°K / h",
                                                        "°K / min","°F","DD * C","DD * F",
                                                        "d°F","d°K","","years",
                                                        "months","weeks","days","h",
                                                        "min","sec","hsec","msec",
                                                        "","Nm","","mm / s",
                                                        "mm / min","m / s","m / min","m / h",
                                                        "km / h","ft / s","ft / min","mi / h",
                                                        "","ft3","m3","gal",
                                                        "l","US gal","","ft3 / s",
                                                        "ft3 / min","m3 / s","m3 / min","m3 / h",
                                                        "gal / min","l / s","l / min","l / h",
                                                        "US gal / min","","°","°C / h",
                                                        "°C / min","°F / h","°F / min","J * s",
                                                        "kg / m3","kWh / m2","kWh / ft2","MJ / m2",
                                                        "MJ / ft2","","N * s","N / m",
                                                        "ppm","ppb","%","Obs / ft",
                                                        "Obs / m","% / s","/ min","/ s",
                                                        "psi / °F","rad","rad / s","rpm",
                                                        "m2 / N","W / m / °K","W / m2 / °K"};

        /// <summary>
        /// Unit numbers paired by position with BACNET_ENGINEERING_UNITS. GetUnitText searches this
        /// array, so the order here is what selects the text: the 0 at position 3 selects "m2". A
        /// -1 marks a position with no number; the lookup argument is a ushort and never equals -1,
        /// so those positions are passed over. A number should appear at most once, since the
        /// search stops at the first match.
        /// </summary>
        public static int[] BACnetUnitId = {    // now we know, what number corespond to string -1 no unit?
                                            -1,166,-1,0,116,1,115,-1,105,106,
											107,108,109,110,111,112,113,114,-1,2,
											3,167,168,169,170,171,4,172,145,122,
											123,173,174,175,5,124,6,7,8,9,
											10,11,12,13,176,177,14,15,178,
											-1,16,17,125,126,18,19,146,20,147,
											148,21,22,-1,23,149,150,24,117,-1,
											127,151,152,128,-1,153,-1,25,26,27,
											129,130,131,-1,28,29,-1,30,118,31,
											32,33,-1,179,180,34,35,36,37,38,
											-1,39,40,41,-1,154,155,42,43,44,
											119,45,46,156,-1,132,47,48,49,50,
											157,51,52,-1,53,133,54,134,55,56,
											57,58,59,60,61,-1,62,63,181,182,
											64,65,66,120,121,-1,67,68,69,70,
											71,72,73,158,159,-1,160,-1,161,162,
											74,163,164,75,76,77,78,-1,79,80,
											81,82,83,-1,142,84,85,165,135,86,
											87,88,136,89,-1,90,91,92,93,94,
											183,186,137,138,139,140,95,187,188,96,
											97,98,143,144,99,100,101,102,103,184,
											104,185,189,141};

    /// <summary>
    /// Service names in a fixed order with no numbers beside them, so a position is the only link
    /// from a service to its name. Inserting, removing or reordering an entry changes the name seen
    /// at every later position. The array lists names only and holds nothing about which services a
    /// given device offers.
    /// </summary>
    public static string[] BACNET_SERVICES_SUPPORTED = { "ACKNOWLEDGE_ALARM", "CONFIRMED_COV_NOTIFICATION", "CONFIRMED_EVENT_NOTIFICATION", "GET_ALARM_SUMMARY",
                                "GET_ENROLLMENT_SUMMARY", "SUBSCRIBE_COV", "ATOMIC_READ_FILE", "ATOMIC_WRITE_FILE", "ADD_LIST_ELEMENT", "REMOVE_LIST_ELEMENT",
                                "CREATE_OBJECT", "DELETE_OBJECT", "READ_PROPERTY", "READ_PROP_CONDITIONAL", "READ_PROP_MULTIPLE", "WRITE_PROPERTY",
                                "WRITE_PROP_MULTIPLE", "DEVICE_COMMUNICATION_CONTROL", "PRIVATE_TRANSFER", "TEXT_MESSAGE", "REINITIALIZE_DEVICE",
                                "VT_OPEN", "VT_CLOSE", "VT_DATA", "AUTHENTICATE", "REQUEST_KEY", "I_AM", "I_HAVE", "UNCONFIRMED_COV_NOTIFICATION",
                                "UNCONFIRMED_EVENT_NOTIFICATION", "UNCONFIRMED_PRIVATE_TRANSFER", "UNCONFIRMED_TEXT_MESSAGE", "TIME_SYNCHRONIZATION", "WHO_HAS",
                                "WHO_IS", "READ_RANGE", "UTC_TIME_SYNCHRONIZATION", "LIFE_SAFETY_OPERATION", "SUBSCRIBE_COV_PROPERTY", "GET_EVENT_INFORMATION" };

        /// <summary>
        /// Long object type names in the same order as BACNET_OBJECT_TYPE, so one type number
        /// indexes both: 1 gives "ANALOG_OUTPUT" here and "AO" there. Changing one array without
        /// the other breaks that pairing, and numbers above 50 throw here as well.
        /// </summary>
        public static string[] BACNET_OBJECT_TYPE_SUPPORTED = { "ANALOG_INPUT", "ANALOG_OUTPUT", "ANALOG_VALUE", "BINARY_INPUT", "BINARY_OUTPUT", "BINARY_VALUE",
                                    "CALENDAR", "COMMAND", "DEVICE", "EVENT_ENROLLMENT", "FILE", "GROUP", "LOOP", "MULTI_STATE_INPUT", "MULTI_STATE_OUTPUT",
                                    "NOTIFICATION_CLASS", "PROGRAM", "SCHEDULE", "AVERAGING", "MULTI_STATE_VALUE", "TRENDLOG", "LIFE_SAFETY_POINT",
                                    "LIFE_SAFETY_ZONE", "ACCUMULATOR", "PULSE_CONVERTER", "EVENT_LOG", "GLOBAL_GROUP", "TREND_LOG_MULTIPLE", "LOAD_CONTROL",
                                    "STRUCTURED_VIEW", "ACCESS_DOOR", "LIGHTING_OUTPUT", "ACCESS_CREDENTIAL", "ACCESS_POINT", "ACCESS_RIGHTS", "ACCESS_USER",
                                    "ACCESS_ZONE", "CREDENTIAL_DATA_INPUT", "NETWORK_SECURITY", "BITSTRING_VALUE", "CHARACTERSTRING_VALUE", "DATE_PATTERN_VALUE",
                                    "DATE_VALUE", "DATETIME_PATTERN_VALUE", "DATETIME_VALUE", "INTEGER_VALUE", "LARGE_ANALOG_VALUE", "OCTETSTRING_VALUE",
                                    "POSITIVE_INTEGER_VALUE", "TIME_PATTERN_VALUE", "TIME_VALUE" };

        /// <summary>
        /// Three labels read by position 0 to 2; any other value throws when used as the index.
        /// </summary>
        public static string[] DEV_ACU_STATE = { "OK", "LOW POWER", "FAIL" };

        /// <summary>
        /// Four labels read by position. If the value is built from two flags worth 1 and 2, then 0
        /// means neither, 1 or 2 means one of them, and 3 means both, matching "RS1 &amp; RS2" at
        /// the last position.
        /// </summary>
        public static string[] DEV_RING_RECEIVE = { "NONE", "RS1", "RS2", "RS1 & RS2" };

        /// <summary>
        /// Program state labels read by state number as the index, 0 for "IDLE" through 5 for
        /// "UNLOADING"; anything above 5 throws IndexOutOfRangeException.
        /// </summary>
        public static string[] BACNET_PROGRAM_STATE = {
            "IDLE",
            "LOADING",
            "RUNNING",
            "WAITING",
            "HALTED",
            "UNLOADING"
        };
    }
}
