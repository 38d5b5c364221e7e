/*
 * Splits a record list into pages of pageSize records, with pages counted from 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DORVOTIA.Services
{
    /// <summary>记录分页。</summary>
    internal static class PaginationService
    {
        /// <summary>总页数，至少 1 页。</summary>
        public static int GetTotalPages(int count, int pageSize)
        {
            // Ceiling division: 45 records at 20 per page give (45 + 19) / 20 = 3, and 0 records
            // still give 1 page; a pageSize of 0 throws DivideByZeroException.
            return Math.Max(1, (count + pageSize - 1) / pageSize);
        }

        /// <summary>第 pageNo 页的记录：小于 1 按第 1 页，超出末页为空。</summary>
        public static IList<JObject> GetPage(IList<JObject> records, int pageNo, int pageSize)
        {
            return records.Skip((Math.Max(pageNo, 1) - 1) * pageSize).Take(pageSize).ToList();
        }
    }
}
