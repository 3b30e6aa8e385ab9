/*
 * Serializable holder for a company id and its version number; ToString shows both, for example
 * "company id = 3, version = 5".
 */
using System;
using RalsaNexBusiness.fastJson;

namespace RalsaNexBusiness.WebService.DTOs {
	[Serializable]
	public class CompanyVersionDTO
	{
		public CompanyVersionDTO()
		{
		}
		
		public int id { get; set; }
		public int version { get; set; }
		
		public override string ToString()
		{
			return string.Format("company id = {0}, version = {1}", id, version);
		}
	}
}
