/*
 * An agenda stored as one JSON file by O365Agendas; the constructor starts Items empty so a new
 * agenda always has a list to fill.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Microsoft.Graph;
using ZenleRen365.Shared;


namespace ZenleRen.Components
{
    public class Agenda
    {
        public List<AgendaItem> Items { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool isTemplate { get; set; }

        public Agenda ()
        {
            Items = new List<AgendaItem>();
        }



    }

}
