/// <summary>
/// An empty class: it has no fields, methods or behaviour.
/// </summary>
public class Controls
{
}
