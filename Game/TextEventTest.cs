/// <summary>
/// Test text event whose valid tags are "pouet" and "test".
/// </summary>
public class TextEventTest : TextEventOS
{
    public TextEventTest(int min, int max, string[] parameters) : base(min, max, parameters)
    {

    }

    protected override string[] GetValidTags => new[] {"pouet", "test"};
}
