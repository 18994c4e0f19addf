/*
 * Declares an internal class that holds only its name constant.
 */
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using DG.Environment;

namespace DG.EA.BL
{
	internal class APLists
	{
		const string ME_NAME = "APLists";
	}
}
