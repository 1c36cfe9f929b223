/// <summary>
/// Function taking an object array of arguments and returning an object.
/// </summary>
public delegate object ProtoExpressionFunction(object[] args);
