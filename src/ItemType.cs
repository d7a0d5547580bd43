/*
 * Enumerates the kinds of item, with Unknown as the first member.
 */
using Microsoft.Exchange.WebServices.Data;
using AlmeZo.SMEX.Utilities;

namespace hookE15Store
{
	enum ItemType
	{
		Unknown,
		Email,
		PostItem,
		Journal,
		Notes,
		Task,
		Contact,
		Calendar,
	}
}
