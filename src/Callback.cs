/// <summary>
/// A message or timer callback that takes no arguments.
/// </summary>
public delegate void Callback();
