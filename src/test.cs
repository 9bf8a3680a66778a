/// <summary>
/// Holds a single static string field initialized to "test".
/// </summary>
public class test
{
	public static string testString="test";
}
