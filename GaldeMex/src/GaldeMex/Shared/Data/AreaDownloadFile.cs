/*
 * Record of public fields for one area download, typed as an ISquidTable of itself; it declares no
 * methods and assigns no defaults.
 */
using SquidShared;
using System;
using System.Collections.Generic;

namespace GaldeMex.Shared.Data
{
    public class AreaDownloadFile : SquidShared.ISquidTable<AreaDownloadFile>
    {
        public string name;
        public string FolderName;
        public DateTime when;
        public int queryID;
        public double percentage;
        public double size;
        public bool isDeleted;
        public List<Tuple<int, int, int>> firstTiles;
    }
}
