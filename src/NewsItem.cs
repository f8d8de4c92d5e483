/// <summary>
/// Immutable pair of a filename and a link, set only by the constructor.
/// </summary>
public class NewsItem
{
	public string filename {get; private set;}
	public string link {get; private set;}

	public NewsItem(string filename, string link)
	{
		this.filename = filename;
		this.link = link;
	}
}
