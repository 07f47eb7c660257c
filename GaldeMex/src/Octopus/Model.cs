/*
 * Holds a model's name and numeric id, plus either three parallel step lists with an optional
 * precision or a dictionary of named step lists. Every constructor goes through the name-and-id
 * constructor. Each one copies the collections it receives, so later changes to the caller's lists
 * do not reach the model. The copy constructor does the same from another model and keeps null
 * collections null. Equality and hashing use only the id.
 */
using System.Collections.Generic;
namespace Octopus
{
    public class Model{

        public string name { get; private set; } 
        public int id { get; private set; } 
        public List<int> stepDt { get; private set; }  
        public List<int> stepFrom { get; private set; }
        public List<int> stepTo { get; private set; }
        public double precision { get; private set; }
        /// <summary>
        /// A public field rather than a property, so callers can replace it; it is null unless the
        /// dictionary constructor or the copy constructor sets it.
        /// </summary>
        public Dictionary <string,List<int>> steps;

        public Model(string name, int id)
        {
            this.name = name;
            this.id = id;
        }

        /// <summary>
        /// Parameters arrive in the order stepDt, stepTo, stepFrom, so a caller passing from before
        /// to swaps the two lists; precision stays 0 here.
        /// </summary>
        public Model(string name, int id, List<int>stepDt, List<int>stepTo, List<int>stepFrom) : this(name, id)
        {
            this.stepDt = new List<int>(stepDt);
            this.stepFrom = new List<int>(stepFrom);
            this.stepTo = new List<int>(stepTo);
        }

        public Model (string name, int id, double precision, List<int> stepDt, List<int> stepTo, List<int> stepFrom) : this(name, id)
        {
            this.stepDt = new List<int>(stepDt);
            this.stepFrom = new List<int>(stepFrom);
            this.stepTo = new List<int>(stepTo);
            this.precision = precision;
        }

        public Model(string name, int id, Dictionary <string,List<int>> steps) : this(name, id)
        {
            // The dictionary is new, but its lists are the same objects as the caller's, so
            // editing one of those lists affects both.
            this.steps = new Dictionary <string,List<int>>(steps);
        }

        public Model(Model model) : this(model.name, model.id)
        {
            this.stepDt = model.stepDt == null ? null : new List<int>(model.stepDt);
            this.stepFrom = model.stepFrom == null ? null : new List<int>(model.stepFrom);
            this.stepTo = model.stepTo == null ? null : new List<int>(model.stepTo);
            this.precision = model.precision;
            this.steps = model.steps == null ? null : new Dictionary<string, List<int>>(model.steps);
        }

        /// <summary>
        /// Two models with the same id compare equal even when their names or steps differ; the
        /// hash code uses the id alone to match this.
        /// </summary>
        public override bool Equals(object obj)
        {
            Model m = (Model)obj;
            return this.id == m.id;
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }
    }
}
