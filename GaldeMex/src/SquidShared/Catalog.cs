/*
 * Classifies each stored Variable into a family and attaches, per family, the display
 * representations, unit tags and converters the rest of the program reads. PrepareCatalog walks
 * every Variable in ISquidTable<Variable>.All and calls GetFamily, which runs TestFamily and
 * writes the result back onto the variable. Each variable of a handled family then goes into
 * ListOfExistingBand, and IsLoaded is set at the end. ModelType reads the stored Family values to
 * tell an air model from a sea model. The static list and flag are shared state read by other
 * classes, such as DorroZaGrib.GetListOfAvailableBand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SquidShared
{
    public static class Catalog
    {
        /// <summary>
        /// Set to true only as the last step of PrepareCatalog, so it stays false if that method
        /// throws part way through.
        /// </summary>
        public static bool IsLoaded = false;
        /// <summary>
        /// Null until PrepareCatalog runs. Code that calls Contains on it, such as
        /// GetListOfAvailableBand, needs PrepareCatalog to have run first.
        /// </summary>
        public static List<Variable> ListOfExistingBand; //List of Available Variables

        /// <summary>
        /// Test Model type
        /// </summary>
        /// <returns></returns>
        public static ModelGeneralType ModelType(Model inModel)
        {
            // A null model, a null variable list or an empty one all give Unknown.
            if (inModel == null || inModel.Variables == null  || inModel.Variables.Count() == 0)
            {
                return ModelGeneralType.Unknown;
            }
            // Wind is tested before Current, so a model that carries both wind and current
            // variables counts as Air.
            if (inModel.Variables.Where(t => t.Family == VariableFamily.Wind).Count() > 0)
            {
                return ModelGeneralType.Air;
            }
            if (inModel.Variables.Where(t => t.Family == VariableFamily.Current).Count() > 0)
            {
                return ModelGeneralType.Sea;
            }

            return ModelGeneralType.Unknown;
        }


        /// <summary>
        /// Stores the family on the variable as a side effect, which is what later readers of
        /// Family, such as ModelType, rely on.
        /// </summary>
        private static VariableFamily GetFamily(Variable inVariable)
        {
            VariableFamily result = TestFamily(inVariable);
            inVariable.Family = result;
            return result;
        }

        private static VariableFamily TestFamily(Variable inVariable)
        {
            // Checks run top to bottom and the first match wins. Label tests come before alias
            // tests, so a variable labelled "Wind Direction" is a Direction even if its alias
            // would match a wind pattern.
            if(inVariable.Label.Contains("Height") && inVariable.Unit == "m")
            {
                return VariableFamily.Height;
            }
            if (inVariable.Label.Contains("Direction"))
            {
                return VariableFamily.Direction;
            }
            // "gust" and "ucurr,vcurr" are classified before the gradient check, so they get a
            // family even when GetGradient returns null.
            if(inVariable.Alias == "gust")
            {
                return VariableFamily.Wind;
            }
            if(inVariable.Alias == "ucurr,vcurr")
            {
                return VariableFamily.Current;
            }
            // Every alias rule below this point needs a gradient. Without one the variable is None
            // and stays out of the catalog.
            if(inVariable.GetGradient() == null)
            {
                return VariableFamily.None;
            }
            // Matches paired aliases such as "10u,10v": digits then "u", a comma, then digits then
            // "v".
            if(Regex.IsMatch(inVariable.Alias, "^[0-9]+u,[0-9]+v$"))
            {
                return VariableFamily.Wind;
            }
            // Matches aliases such as "2t", or exactly "sst".
            if (Regex.IsMatch(inVariable.Alias, "^[0-9]+t$") || inVariable.Alias == "sst")
            {
                return VariableFamily.Temp;
            }
            if(inVariable.Alias == "prmsl")
            {
                return VariableFamily.Pressure;
            }
            //Matchs everything!
            if (inVariable.Alias != null && inVariable.Alias != "" && !inVariable.Alias.Contains(","))
            {
                // Any remaining single alias (non-empty, no comma) lands here. Paired aliases with
                // a comma that matched nothing above end as None.
                return VariableFamily.DirectGradient;
            }
            return VariableFamily.None;
        }

        /// <summary>
        /// Prepare the list of existing variables and their representations
        /// </summary>
        public static void PrepareCatalog()
        {
            // A fresh list on each call, so running PrepareCatalog again rebuilds the catalog
            // rather than appending to it.
            ListOfExistingBand = new List<Variable>();

            foreach (Variable variable in ISquidTable<Variable>.All)
            {
                VariableFamily family = GetFamily(variable);

                switch (family)
                {
                    case VariableFamily.Wind:
                        // A two-parameter wind gets the vector views (barbs, stream lines). A
                        // single-parameter one, such as gust, only gets the gradient.
                        if (variable.HasTwoParam)
                        {
                            variable.Representations = new List<VariableRepresentation>() { VariableRepresentation.Barb, VariableRepresentation.DirectGradient, VariableRepresentation.StreamLines, VariableRepresentation.DynamicStream};
                        }
                        else
                        {
                            variable.Representations = new List<VariableRepresentation>() { VariableRepresentation.DirectGradient };
                        }

                        if(variable.Unit == "m/s")
                        {
                            // Retags the unit so UserPreferencesConvertedValues applies the
                            // wind-speed preference to this variable instead of the GPS speed one.
                            // A second run sees "m/s wind" and leaves it unchanged.
                            variable.Unit = "m/s wind";
                        }

                        ListOfExistingBand.Add(variable);

                        break;
                    case VariableFamily.Pressure:
                        variable.Representations = new List<VariableRepresentation>() {VariableRepresentation.DirectGradient, VariableRepresentation.IsoLine };
                        // Spacing used between pressure iso-lines.
                        variable.isoSpacing = 100.0f;
                        ListOfExistingBand.Add(variable);

                        break;
                    case VariableFamily.Temp:
                        // Adds the Celsius-to-Kelvin offset, so 15 becomes 288.15.
                        variable.Converter = t => t + 273.15;
                        variable.Representations = new List<VariableRepresentation>() { VariableRepresentation.DirectGradient, VariableRepresentation.IsoLine };
                        ListOfExistingBand.Add(variable);

                        break;
                    case VariableFamily.Current:

                        variable.Representations = new List<VariableRepresentation>(){ VariableRepresentation.Current, VariableRepresentation.DirectGradient };
                        ListOfExistingBand.Add(variable);
                        break;
                    case VariableFamily.Direction:
                        variable.Representations = new List<VariableRepresentation>() { VariableRepresentation.Direction };
                        ListOfExistingBand.Add(variable);
                        break;
                    case VariableFamily.Height:
                        variable.Representations = new List<VariableRepresentation>() { VariableRepresentation.DirectGradient };
                        ListOfExistingBand.Add(variable);
                        // The "m height" tag routes conversion to the height preference rather
                        // than the distance one.
                        variable.Unit = "m height";
                        break;
                    case VariableFamily.DirectGradient:
                        variable.Representations = new List<VariableRepresentation>() { VariableRepresentation.DirectGradient };
                        ListOfExistingBand.Add(variable);

                        break;
                    // Any family value not listed here throws. None is listed after default and is
                    // simply skipped.
                    default:
                        throw new Exception ("Unhandled type");
                    case VariableFamily.None:
                        break;
                }
            }
            IsLoaded = true;
        }
    }
}
