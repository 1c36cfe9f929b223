/// <summary>
/// Callback that takes one output string and returns an int.
/// </summary>
public delegate int OutputCall(string output);
