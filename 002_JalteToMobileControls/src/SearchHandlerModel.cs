/*
 * A plain data item for CustomSearchHandler. Description is both the text shown in results and the
 * text the query filters on.
 */
using System;

namespace JalteTo.Mobile.Controls
{
    public class SearchHandlerModel
    {
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public string Description { get; set; }

        public SearchHandlerModel() { }

        public SearchHandlerModel(Guid guid, int id, string description)
        {
            GUID = guid;
            ID = id;
            Description = description;
        }
    }
}
