using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using RefineryTimer.Data;

namespace RefineryTimer.Services
{
	/// <summary>
	/// Reads the price cache that the CitizenHauler add-on writes: a JSON array of commodity price
	/// records, one for each trade terminal, with "commodity_name" and "price_sell" (aUEC per SCU,
	/// 0 where that terminal does not buy it).
	/// </summary>
	public class CitizenHaulerPriceService
	{
		/// <summary>
		/// Averages each commodity's sell prices above zero; a commodity with none is left out. A
		/// file that can't be read or parsed gives null, so the caller keeps its old prices.
		/// </summary>
		public Dictionary<string, PriceInfo> LoadPricesFromCache(string path)
		{
			try
			{
				return JArray.Parse(File.ReadAllText(path))
					.Select(record => new { Name = (string)record["commodity_name"], Price = (double?)record["price_sell"] ?? 0 })
					.Where(record => !string.IsNullOrEmpty(record.Name) && record.Price > 0)
					.GroupBy(record => record.Name)
					.ToDictionary(group => group.Key, group => new PriceInfo { AveragePrice = group.Average(record => record.Price) });
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
