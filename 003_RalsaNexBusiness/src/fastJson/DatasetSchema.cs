/*
 * Plain data holders: Getters pairs a member name and type with a getter delegate, and
 * DatasetSchema carries a name and a list of strings.
 */
using System;
using System.Collections.Generic;

namespace RalsaNexBusiness.fastJson
{
    internal class Getters
    {
        public string Name;
        public JSON.GenericGetter Getter;
        public Type propertyType;
    }

    public class DatasetSchema
    {
        public DatasetSchema()
        {

        }

        public List<string> Info { get; set; }

        public string Name { get; set; }
    }
}
