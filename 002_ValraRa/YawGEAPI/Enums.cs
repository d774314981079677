namespace YawGEAPI
{
    /// <summary>
    /// Error and Info are second spellings of ERROR and INFO.
    /// </summary>
    public enum NotificationType { ERROR, INFO, SUCCESS, Warning, Error = ERROR, Info = INFO }

    /// <summary>
    /// How a condition compares the other input with its Value.
    /// </summary>
    public enum ConditionOperator { EQUAL, GREATER_THAN, LESS_THAN }

    /// <summary>
    /// ADD, SUBTRACT, MULTIPLY, DIVIDE and CLAMP read a second input; the rest work on the value alone.
    /// </summary>
    public enum MathType { ADD, SUBTRACT, MULTIPLY, DIVIDE, CLAMP, ABS, POW, SQRT, RECIPROCAL }

    /// <summary>
    /// CENTERING follows the input, RELATIVE uses its change since the last frame, and
    /// NON_CENTERING adds the input to the previous output.
    /// </summary>
    public enum ProfileComponentType { CENTERING, RELATIVE, NON_CENTERING }

    /// <summary>
    /// An event id sent by the seat's arcade buttons. The ids are the seat's bytes; none is named.
    /// </summary>
    public enum ARCADE_EVENT_TYPE : byte { }
}
