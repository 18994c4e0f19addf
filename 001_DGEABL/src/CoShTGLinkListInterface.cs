/*
 * Declares a doubly linked list node, with settable previous and next links, a read-only name and
 * ID, and a settable tag.
 */
namespace DG.EA.BL
{
	/// <summary>
	/// Summary description for CoShTGLinkList.
	/// </summary>

	public interface CoShTGLinkListInterface
	{
		CoShTGLinkListInterface PreviousNode
		{
			get;
			set;
		}

		CoShTGLinkListInterface NextNode
		{
			get;
			set;
		}

		string Name
		{
			get;
		}

		int ID
		{
			get;
		}

		string Tag
		{
			get;
			set;
		}
	}
}
