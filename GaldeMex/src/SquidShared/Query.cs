/*
 * Data records stored through ISquidTable: a saved download query over an area and a model, the
 * GRIB files it produced, geographic zones, and links between subscriptions, models and zones.
 * Several properties are lookups rather than stored fields: GribList, model and isActive search
 * the ISquidTable collections on each read, so their results reflect the tables at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace SquidShared
{
    /// <summary>
    /// Represente une requête radio
    /// </summary>
    public class Query : ISquidTable<Query>
    {
        public double LatitudeNW;
        public double LongitudeNW;
        public double LatitudeSE;
        public double LongitudeSE;
        public int ModelID;
        public string Name { get; set; }
        public string Steps { get; set; }//Serialised json string of uint[] object
        public DateTime LastUsed;
        public bool isImported { get; set; }
        /// <summary>
        /// Returns this query's non-deleted files, newest first, as a new list built on each get.
        /// </summary>
        public List<GribFile> GribList { 
            get {
                return ISquidTable<GribFile>.All.Where(t => t.queryID == this.id && !t.isDeleted).OrderByDescending(t => t.when).ToList();
            } 
        }
        public bool IsLatest;
        public bool IsAutoDownload;

        public bool isMail { get; set; }

        public Model model
        {
            get
            {
                return ISquidTable<Model>.All.Where(t => t.id == ModelID).FirstOrDefault();
            }
            // Setting null stores -1, so the getter then returns null unless some model has id -1.
            set {
                if(value == null)
                {
                    ModelID = -1;
                    return;
                }
                ModelID = value.id;
            }
        }
        public List<Variable> Variables{ get; set;}
        /// <summary>
        /// A new Area is built on each get, so changing it does not write back to the four
        /// coordinate fields.
        /// </summary>
        public Area area { get
            {
                return new Area(LatitudeNW, LongitudeNW, LatitudeSE, LongitudeSE);
            } }
        public bool isCompressed;
    }

    /// <summary>
    /// Représente les fichiers Grib téléchargé
    /// </summary>
    public class GribFile : ISquidTable<GribFile>
    {
        //Name aka "3.gr2", for user
        public string name;
        //Filename is for backend processing, aka "offiner_gl_637_didcvdcnd_528gsffsdfs.jpeg"
        public string filename;
        public DateTime when;
        public int queryID;
        public bool isDeleted;
        public bool isImported;
    }

    public class ZoneGeo: ISquidTable<ZoneGeo>
    {
        public string NAME;
        public string ROUTINGNAME;
        public string LABEL;
        public double NW_LAT;
        public double NW_LON;
        public double SE_LAT;
        public double SE_LON;
    }

        public class ResZoneSubMod : ISquidTable<ResZoneSubMod>
    {
        public int ID_SUB_FK;
        public int ID_MOD_FK;
        public int ID_ZONE_FK;
        /// <summary>
        /// Computed and left out of JSON. It is true when any UserSub with the same subscription id
        /// ends today or later.
        /// </summary>
        [JsonIgnore]
        public bool isActive { get
            {
                return ISquidTable<UserSub>.All.Where(t => t.FIN >= DateTime.Today && t.ID_SUB_FK == this.ID_SUB_FK).FirstOrDefault() != null;
            }
        }
    }
}
