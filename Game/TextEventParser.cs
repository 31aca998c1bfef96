/// <summary>
/// Text event parser whose Init method has an empty body.
/// </summary>
public class TextEventParser
{
    public void Init()
    {
    }
}
