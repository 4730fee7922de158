/*
 * Generic table access: initialize, insert a row of values (replacing an existing row by default),
 * and read columns where one column equals a value.
 */
using System.Collections.Generic;

namespace wsDnfService
{
	public interface IDatabaseService
	{
		void Initialize();

		void InsertRow(string table, List<object> values, bool replaceIfExists = true);
		List<string> GetRowWhere(string table, List<string> columns, string whereColumn, string equalsValue);
	}
}
