/*
 * Turns a forecast field's numeric code into a short name, a description and a unit, all held in a
 * mutable Parameter object. The lookup runs once, inside the constructor. The one-argument
 * constructor searches a single flat code table through setGrib1Parameter. The three-argument
 * constructor switches on discipline, then on category, and passes the number to one private
 * setter per category; each setter is a switch that writes all four fields together. No setter has
 * a default branch, so a code with no case keeps whatever the fields held before the call.
 */
using System;

namespace Tortedex.GribCS
{
    /// <summary>
    /// A parameter is a identification name, 
    /// description and unit of a physical structure like temperature, wind, waves etc.
    /// The table structures are defined at https://apps.ecmwf.int/codes/grib/format/grib2/ctables/0/
    /// </summary>
    public sealed class Parameter
    {
        /// <summary>
        /// The entry's code inside the table that filled it; it is not a key across tables.
        /// Temperature comes back as 0 through Parameter(0, 0, 0) but as 11 through Parameter(11).
        /// The field is -1 after the default constructor or any fallback branch. It stays 0 when a
        /// setter finds no case, because C# sets int fields to zero and nothing resets this one. A
        /// result of 0 therefore cannot, on its own, tell the temperature entry apart from a failed
        /// lookup, so check Name as well.
        /// </summary>
        private int number;
        /// <summary>
        /// Short name of the entry. Names repeat inside one table: CDLYR appears at cloud codes 14
        /// and 192. They also repeat across tables: UGRD comes from both Parameter(33) and
        /// Parameter(2, 2, 0). A name therefore identifies a quantity but not the code or table
        /// that produced it. A setter miss leaves this null, the fallbacks store "undefined", and
        /// wave code 49 stores an empty string. Callers must handle three different values that all
        /// mean no usable name.
        /// </summary>
        private String name;
        /// <summary>
        /// Free text copied into each case exactly as written. Some entries end with a space and
        /// some carry a '*' suffix, and both are kept. An equality check against a literal must
        /// match those characters exactly, or it fails on an entry that was found. Like the other
        /// strings, it is null after a setter miss and "undefined" after a fallback branch.
        /// </summary>
        private String description;
        /// <summary>
        /// Unit as a plain string with no shared format. The grouped tables write "m s-1" and the
        /// flat table writes "m/s" for the same speed. Direction units appear as "degree true",
        /// "degree True", "Degree true" and "deg true". Some entries hold a reference such as "See
        /// Table 4.206" or "Code table 4.222", meaning the field carries category codes rather than
        /// a measured amount. Code that converts or labels values by unit must cover every spelling
        /// it relies on.
        /// </summary>
        private String unit;

        /// <summary>
        /// Id number defined at the aplications catalog/API definition
        /// </summary>
        public int Number { get => number; set => number = value; }
        /// <summary>
        /// The setter is public, so any holder of the object can overwrite a looked-up entry one
        /// field at a time. After that, nothing keeps Name, Description, Unit and Number consistent
        /// with each other or with any table entry. Null is accepted and returned unchanged by the
        /// getter. Code that caches Parameter objects and shares them should not let callers write
        /// through these setters, or every reader sees the change.
        /// </summary>
        public string Name { get => name; set => name = value; }
        /// <summary>
        /// Accepts any string, including null, without a check. The getter returns exactly what was
        /// stored, so a description written here replaces the table text for every later reader of
        /// this instance.
        /// </summary>
        public string Description { get => description; set => description = value; }
        /// <summary>
        /// Assigning here only changes the label. The class stores no data values of its own, so no
        /// number is rescaled when the unit changes. Code that displays a value next to this string
        /// must keep the value and the label in step itself.
        /// </summary>
        public string Unit { get => unit; set => unit = value; }

        /// <summary>
        /// Empty constructor
        /// </summary>
        public Parameter()
        {
            // -1 is the sentinel for an unknown parameter. Every fallback branch of the
            // three-argument constructor writes the same four values, so Parameter() and
            // Parameter(0, 8, 0) end in identical state. A setter miss is different: it leaves 0
            // and null. A caller that wants to reject any unknown code should therefore test both
            // Number == -1 and Name == null, not just one of them.
            this.number = -1;
            // The lower-case literal "undefined" is shared by this constructor and every fallback
            // branch below. A comparison against it must use that exact spelling, since a default
            // string comparison is case-sensitive.
            this.name = "undefined";
            // Description gets the same lower-case literal as Name. After this constructor, a
            // check of any one of Name, Description or Unit against "undefined" gives the same
            // answer. A setter miss works differently: it leaves all three strings null, so a test
            // on this literal does not catch it.
            this.description = "undefined";
            // Unit is the last field written. None of these four assignments reads another field,
            // so their order can change freely. All four must run, though: a field skipped here
            // would keep its C# default of null or 0 and would look like a setter miss instead of
            // the sentinel.
            this.unit = "undefined";
        }

        /// <summary>
        /// Full initialization of the object
        /// </summary>
        /// <param name="number"> number identification </param>
        /// <param name="name"> name identification </param>
        /// <param name="description"> name description </param>
        /// <param name="unit"> measurement unit </param>
        public Parameter(int number , String name , String description , String unit)
        {
            // Stores the four arguments as given, with no lookup and no check. Negative codes,
            // null strings and values that contradict the tables are all kept. For example, new
            // Parameter(-1, "undefined", "undefined", "undefined") reproduces the default
            // constructor's state exactly. This is the only way to build an entry that no table
            // lists.
            this.number = number;
            // The string reference is stored as given. C# strings are immutable, so nothing the
            // caller later does to its own variable reaches this field. Only the public Name
            // setter can change it afterwards.
            this.name = name;
            // No trimming or case change is applied. A description passed with a trailing space or
            // a '*' suffix keeps it, the same way several table entries keep theirs.
            this.description = description;
            // The unit is not checked against any table spelling. "m/s", "m s-1", an empty string
            // or null are all stored unchanged, and no other field is derived from it.
            this.unit = unit;
        }

        /// <summary>
        /// Initialization by using value number request
        /// </summary>
        /// <param name="number"> defines which parameter type its </param>
        public Parameter(int number)
        {
            /// Same initialization of setGrib1Parameter(number);
            setGrib1Parameter(number);
        }

        /// <summary>
        /// Initialization using Discipline as a custom type of parameters information
        /// </summary>
        public Parameter(int number, int category, int discipline)
        {
            // Lookup order is discipline first, then category, then number inside the chosen
            // setter. Worked example: Parameter(2, 2, 0) takes case 0 here and case 2 in the inner
            // switch, and setMomentum(2) sets Number 2, Name "UGRD" and Unit "m s-1". A discipline
            // other than 0, 3 or 10 goes straight to the outer default branch, and category and
            // number are never read.
            switch (discipline)
            {
                // Discipline 0 accepts categories 0 to 7 and 19. Each case calls exactly one
                // setter and passes the number unchanged, so the meaning of a number depends
                // entirely on the category chosen here. For example, number 1 is VTMP in category
                // 0, RH in category 1 and WIND in category 2.
                case 0:
                    // Category picks the setter. Any category without a case, including negatives,
                    // falls to the default branch below and receives the -1 / "undefined" sentinel
                    // rather than the 0 / null that a setter miss leaves.
                    switch (category)
                    {
                        // Temperature
                        case 0:
                            // Worked example: Parameter(0, 0, 0) gives TMP with unit "K". To show
                            // it in Celsius, subtract 273.15, so 288.15 becomes 15. Parameter(21,
                            // 0, 0) matches nothing in setTemperature and leaves Number 0 and null
                            // strings.
                            this.setTemperature(number);
                            // This break leaves only the inner category switch. Control then
                            // reaches the discipline-0 break and the constructor ends. Whatever
                            // setTemperature wrote, or left untouched on a miss, is therefore the
                            // final state of the object.
                            break;
                        // Moisture
                        case 1:
                            // Worked example: Parameter(1, 1, 0) gives RH in "%", and Parameter(8,
                            // 1, 0) gives APCP in "kg m-2". Numbers that fall in the gaps of
                            // setMoisture, such as 63 or 100, leave the fields at 0 and null.
                            this.setMoisture(number);
                            // As in every category case, nothing runs after the setter except the
                            // two breaks. A miss inside setMoisture is therefore never turned into
                            // the -1 sentinel; only an unsupported category gets that.
                            break;
                        // Momentum
                        case 2:
                            // Worked example: Parameter(2, 2, 0) and Parameter(3, 2, 0) give UGRD
                            // and VGRD, the two horizontal wind components in "m s-1". Speed is
                            // the square root of the sum of their squares, so components 6 and 8
                            // give 10 m s-1. That is the same kind of value Parameter(1, 2, 0),
                            // WIND, names directly.
                            this.setMomentum(number);
                            // Without this break the file would not compile, since C# forbids
                            // falling from case 2 into case 3. The momentum setter's four writes
                            // can therefore never be followed by writes from setMass for the same
                            // number.
                            break;
                        // Mass
                        case 3:
                            // Worked example: Parameter(1, 3, 0) gives PRMSL in "Pa". A reading in
                            // hectopascals divides by 100, so 101325 becomes 1013.25.
                            // Parameter(192, 3, 0) reaches the MSLET entry of the same setter.
                            this.setMass(number);
                            // This ends the mass case. Codes 26 to 191 and codes above 212 go
                            // through setMass without a match and arrive here with Number 0 and
                            // null strings.
                            break;
                        // Short wave radiation
                        case 4:
                            // Worked example: Parameter(7, 4, 0) gives DSWRF in "W m-2". Codes 13
                            // to 49 have no case in setShortWaveRadiation, so Parameter(20, 4, 0)
                            // leaves Number 0 and null strings.
                            this.setShortWaveRadiation(number);
                            // This ends the short-wave case. Parameter(7, 4, 0) and Parameter(192,
                            // 4, 0) both stop here with DSWRF and the same description and unit.
                            // Only Number tells them apart.
                            break;
                        // Long wave Radiation
                        case 5:
                            // Worked example: Parameter(3, 5, 0) gives DLWRF. Parameter(192, 5, 0)
                            // gives the same name and description but stores Number 192, so Number
                            // keeps the two apart.
                            this.setLongWaveRadiation(number);
                            // This ends the long-wave case. Codes 7 to 191 and codes above 197
                            // have no case in setLongWaveRadiation and reach this break with the
                            // fields unchanged.
                            break;
                        // Cloud 
                        case 6:
                            // Worked example: Parameter(1, 6, 0) gives TCDC in "%". Parameter(192,
                            // 6, 0) gives CDLYR, the same entry that code 14 of this category
                            // holds.
                            this.setCloud(number);
                            // This ends the cloud case. Codes 34 to 191 and codes above 201 miss
                            // in setCloud and reach this break with Number 0 and null strings.
                            break;
                        // Thermodynamic stability indices
                        case 7:
                            // Category 7 is routed to setCAPE, whose switch covers codes 0 to 10.
                            // Parameter(6, 7, 0) gives CAPE in "J kg-1", and Parameter(11, 7, 0)
                            // leaves 0 and null.
                            this.setCAPE(number);
                            // This ends category 7. Parameter(10, 7, 0) stops here with LFTX in
                            // "K", and Parameter(-1, 7, 0) stops here with the fields untouched.
                            break;
                        // Physical atmospheric properties
                        case 19:
                            // Categories 8 to 18 have no case, so only category 19 reaches
                            // setPhysicalAtmosphericProperties. Parameter(0, 19, 0) gives VIS in
                            // "m".
                            this.setPhysicalAtmosphericProperties(number);
                            // This ends category 19, the last supported category of discipline 0.
                            // The break after the default branch is the only other way out of this
                            // inner switch.
                            break;
                        // Any other discipline-0 category, such as Parameter(0, 14, 0) or
                        // Parameter(0, -1, 0), gets all four sentinel values here.
                        default:
                            // Number -1 is what marks an unsupported category. Parameter(0, 9, 0)
                            // ends here at -1. Parameter(999, 0, 0) instead reaches
                            // setTemperature, matches nothing and keeps 0. The two kinds of
                            // failure can therefore be told apart by Number.
                            this.number = -1;
                            // This is the same "undefined" literal the default constructor uses,
                            // so an instance from this branch matches new Parameter() field by
                            // field.
                            this.name = "undefined";
                            // Description is overwritten even though nothing was looked up. In a
                            // constructor the strings start as null, so without this line the
                            // field would read as a setter miss rather than as the sentinel.
                            this.description = "undefined";
                            // Unit gets the sentinel too. A display that prints Unit without
                            // checking Number would show the word "undefined" next to the value.
                            this.unit = "undefined";
                            // This break leaves the inner switch. The discipline-0 break that
                            // follows then leaves the outer one.
                            break;

                    }
                    // Ends the discipline-0 case. C# does not allow falling through from one case
                    // into the next, so without this break the file would not compile.
                    break;
                // Image format
                case 3:
                    // Discipline 3 has one supported category, so an if takes the place of a
                    // nested switch. The break inside the if leaves the outer switch, so the
                    // fallback assignments below run only when category is not 0.
                    if(category == 0)
                    {
                        // Worked example: Parameter(2, 0, 3) gives SBTMP with unit "Numeric".
                        // Parameter(0, 0, 3) matches no case in setImageFormatProducts and leaves
                        // Number 0 and null strings, not the sentinel.
                        this.setImageFormatProducts(number);
                        // Without this break, control would continue to the four fallback
                        // assignments below and overwrite a found entry with -1 and "undefined".
                        break;
                    }
                    // Reached only when category is not 0, for example Parameter(1, 1, 3). The
                    // result is then the same as the default constructor's.
                    this.number = -1;
                    // Name gets the sentinel string, as in the outer default branch. Parameter(1,
                    // 1, 3) and Parameter(1, 1, 4) therefore end in the same state, although only
                    // one of them has a supported discipline.
                    this.name = "undefined";
                    // Description follows the same pattern. None of the four sentinel writes
                    // depends on category or number.
                    this.description = "undefined";
                    // Unit is the last sentinel write. Dropping any one of these four lines would
                    // leave that field at its C# default, null for strings, and would mix the two
                    // failure signals.
                    this.unit = "undefined";
                    // This break leaves the outer switch. It is the only exit from the
                    // discipline-3 case when category is not 0.
                    break;
                // Ocean
                case 10:
                    // Discipline 10 supports categories 0 to 3, and the number is passed through
                    // unchanged. Parameter(0, 0, 10), Parameter(0, 1, 10) and Parameter(0, 2, 10)
                    // give WVSP1, DIRC and ICEC, so the same number means a different quantity in
                    // each category.
                    switch (category)
                    {
                        // Waves
                        case 0:
                            // Worked example: Parameter(3, 0, 10) gives HTSGW in "m", and
                            // Parameter(10, 0, 10) gives DIRPW in "degree true". setWaves covers 0
                            // to 63 with no gaps, so only negatives or values of 64 and above
                            // miss.
                            this.setWaves(number);
                            // This ends the waves case. setWaves has no gaps from 0 to 63, so
                            // Parameter(n, 0, 10) for any n in that range leaves here with a
                            // non-null Name. For code 49 that Name is an empty string.
                            break;
                        // Currents
                        case 1:
                            // Worked example: Parameter(1, 1, 10) gives SPC in "m s-1". Codes 4 to
                            // 191 and codes above 195 leave 0 and null.
                            this.setCurrents(number);
                            // This ends the currents case. Parameter(192, 1, 10) stops here with
                            // OMLU, the first entry of the mixed-layer and barotropic pairs.
                            break;
                        // Ice
                        case 2:
                            // Worked example: Parameter(1, 2, 10) gives ICETK in "m". setIce
                            // covers only 0 to 9.
                            this.setIce(number);
                            // This ends the ice case. Parameter(10, 2, 10) misses, because setIce
                            // stops at 9, and leaves here with 0 and null.
                            break;
                        // Surface properties
                        case 3:
                            // Worked example: Parameter(0, 3, 10) gives WTMP in "K", and
                            // Parameter(192, 3, 10) gives SURGE in "m".
                            this.setSurfaceProperties(number);
                            // This ends the surface-properties case. Parameter(250, 3, 10) gives
                            // ETCWL, while Parameter(251, 3, 10) misses and keeps 0 and null.
                            break;
                        // Categories 4 and above under discipline 10, such as Parameter(0, 4, 10),
                        // get the sentinel values.
                        default:
                            // Category 4 and above, and any negative category under discipline 10,
                            // land here. Parameter(0, 4, 10) therefore ends with Number -1, not
                            // the 0 that a setter miss would leave.
                            this.number = -1;
                            this.name = "undefined";
                            this.description = "undefined";
                            this.unit = "undefined";
                            // This break leaves the category switch. The discipline-10 break below
                            // then exits the outer switch.
                            break;
                    }
                    // This ends the discipline-10 case. It runs after both the setter calls and
                    // the default branch, so every path through discipline 10 leaves here.
                    break;
                // Disciplines other than 0, 3 and 10, including negatives, land here whatever the
                // category and number are. For example, Parameter(0, 0, 2) and Parameter(3, 0, 1)
                // both end as Number -1 with "undefined" strings.
                default:
                    // Disciplines such as 1, 2 or 4 reach this branch even when their category and
                    // number would be valid under another discipline. Parameter(0, 0, 1) is not
                    // temperature; it is the sentinel.
                    this.number = -1;
                    this.name = "undefined";
                    this.description = "undefined";
                    this.unit = "undefined";
                    // The outer switch ends here, and so does the constructor. No code after the
                    // switch touches the fields, so the last write made inside the switch is the
                    // object's final state.
                    break;

            }
        }

        /// <summary>
        /// Fills the fields for discipline 0, category 7, from codes 0 to 10. Each case assigns all
        /// four fields. There is no default branch, so a number outside that range returns without
        /// touching anything; after the three-argument constructor, that means Number 0 and null
        /// strings. Every set method below works the same way, so adding an entry means adding one
        /// case that writes all four fields.
        /// </summary>
        private void setCAPE(int number)
        {
            // Switches on the raw code with no range check first, so a negative value simply
            // matches nothing and leaves the fields unset.
            switch (number)
            {
                // In this switch the case label and the stored Number always agree, so
                // Parameter(0, 7, 0).Number is 0. The category and discipline passed to the
                // constructor are not stored in any field, so they cannot be read back from the
                // object.
                case 0:
                    this.number = 0;
                    // The description carries the reference level in parentheses, here 500 hPa. A
                    // label built from Description shows that level, while Name shows only PLI.
                    this.description = "Parcel Lifted Index (to 500 hPa)";
                    // For this index "K" is a temperature difference. Converting it to Celsius
                    // therefore needs no 273.15 offset: a value of -4 reads as -4 degrees.
                    this.unit = "K";
                    // In this setter Name is assigned last, the reverse of setTemperature's order.
                    // No line here reads a field, so the order has no effect on the result.
                    this.name = "PLI";
                    break;
                // The best lifted index sits next to the parcel version and has the same unit.
                // Parameter(1, 7, 0) gives BLI here, and the flat table gives BLI at Parameter(77)
                // with its own Number.
                case 1:
                    this.number = 1;
                    this.description = "Best Lifted Index (to 500 hPa)";
                    this.unit = "K";
                    this.name = "BLI";
                    break;
                // Parameter(2, 7, 0) gives KX. The flat table holds the same name at
                // Parameter(133), so Name alone does not show which constructor built the object.
                case 2:
                    this.number = 2;
                    this.description = "K Index";
                    this.unit = "K";
                    this.name = "KX";
                    break;
                // setGrib1Parameter has no KOX case, so only the three-argument constructor can
                // produce this entry.
                case 3:
                    this.number = 3;
                    this.description = "KO Index";
                    this.unit = "K";
                    this.name = "KOX";
                    break;
                // The Total Totals Index is stored with unit "K", like the lifted indices. The
                // flat table has no TOTALX case, so Parameter(n) never returns it.
                case 4:
                    this.number = 4;
                    this.description = "Total Totals Index";
                    this.unit = "K";
                    this.name = "TOTALX";
                    break;
                // Unit "Numeric" marks this index as a plain number, unlike the "K" of the lifted
                // indices next to it. Code that picks a unit from the category alone would show
                // the wrong unit for this entry, so read Unit per code.
                case 5:
                    this.number = 5;
                    this.description = "Sweat Index";
                    this.unit = "Numeric";
                    this.name = "SX";
                    break;
                // CAPE is energy per unit mass. One joule per kilogram equals one square metre per
                // second squared, so 1000 J kg-1 is also 1000 m2 s-2. The flat table writes this
                // unit as "J/kg".
                case 6:
                    this.number = 6;
                    this.description = "Convective Available Potential Energy";
                    this.unit = "J kg-1";
                    this.name = "CAPE";
                    break;
                // CIN shares CAPE's unit. Parameter(7, 7, 0) gives it here, and Parameter(156)
                // gives it from the flat table with the unit spelled "J/kg".
                case 7:
                    this.number = 7;
                    this.description = "Convective Inhibition";
                    this.unit = "J kg-1";
                    this.name = "CIN";
                    break;
                // Parameter(8, 7, 0) gives HLCY. The flat table holds the same name at
                // Parameter(190), where the unit "m2/s2" uses a slash instead of a no-break space,
                // so the two unit strings never compare equal.
                case 8:
                    this.number = 8;
                    this.description = "Storm Relative Helicity";
                    // The unit contains a no-break space (U+00A0) between "m2" and "s-2". It does
                    // not compare equal to "m2 s-2" typed with an ordinary space, although both
                    // look the same when printed.
                    this.unit = "m2\u00A0s-2";
                    this.name = "HLCY";
                    break;
                // The Energy Helicity Index has unit "Numeric", a plain number. The flat table has
                // no EHLX case.
                case 9:
                    this.number = 9;
                    this.description = "Energy Helicity Index";
                    this.unit = "Numeric";
                    this.name = "EHLX";
                    break;
                // Code 10 uses the name LFTX, which the flat table also uses at code 131. A lookup
                // keyed on Name alone would treat the two as one entry.
                case 10:
                    this.number = 10;
                    this.description = "Lifted Index";
                    this.unit = "K";
                    this.name = "LFTX";
                    break;
            }
        }

        /// <summary>
        /// Covers discipline 10, category 3, with codes 0, 1, 192 to 202 and 242 to 250. Every code
        /// between those blocks, such as 2, 100 or 210, has no case and leaves Number 0 and null
        /// strings. The blocks are not contiguous, so a loop over a range of codes will hit both
        /// hits and misses.
        /// </summary>
        private void setSurfaceProperties(int number)
        {
            // This switch is the whole lookup: there is no range check and no separate table
            // object. Adding a code means adding one case with all four writes. A case that forgot
            // one write would leave that field holding whatever it had before the call.
            switch (number)
            {
                // Parameter(0, 3, 10) gives WTMP in "K". To show Celsius, subtract 273.15, so
                // 293.15 becomes 20.
                case 0:
                    this.number = 0;
                    this.description = "Water Temperature";
                    this.unit = "K";
                    this.name = "WTMP";
                    break;
                // DSLM is a deviation of sea level in metres and can be negative. The flat table
                // has the same name at Parameter(82), also in "m".
                case 1:
                    this.number = 1;
                    this.description = "Deviation of Sea Level from Mean";
                    this.unit = "m";
                    this.name = "DSLM";
                    break;
                // Codes from 192 form a separate block. Parameter(192, 3, 10) gives SURGE, a
                // height in metres like DSLM at code 1.
                case 192:
                    this.number = 192;
                    this.description = "Hurricane Storm Surge";
                    this.unit = "m";
                    this.name = "SURGE";
                    break;
                // Code 193 is the extra-tropical counterpart of SURGE at code 192. Both are
                // heights in "m", so only Name, Description or Number tells them apart.
                case 193:
                    this.number = 193;
                    this.description = "Extra Tropical Storm Surge";
                    this.unit = "m";
                    this.name = "ETSRG";
                    break;
                // Codes 194 and 195 are both heights relative to the geoid in metres, named ELEV
                // and SSHG. Description, not Unit, tells them apart.
                case 194:
                    this.number = 194;
                    this.description = "Ocean Surface Elevation Relative to Geoid";
                    this.unit = "m";
                    this.name = "ELEV";
                    break;
                case 195:
                    this.number = 195;
                    this.description = "Sea Surface Height Relative to Geoid";
                    this.unit = "m";
                    this.name = "SSHG";
                    break;
                // This is the only density in the switch, in "kg m-3". The reference depth is part
                // of the description text, not a separate field.
                case 196:
                    this.number = 196;
                    this.description = "Ocean Mixed Layer Potential Density (Reference 2000m)";
                    this.unit = "kg m-3";
                    this.name = "P2OMLT";
                    break;
                // Codes 197 and 198 are heat fluxes in "W m-2". A flux of 1 W m-2 held for one
                // hour delivers 3600 J m-2.
                case 197:
                    this.number = 197;
                    this.description = "Net Air-Ocean Heat Flux";
                    this.unit = "W m-2";
                    this.name = "AOHFLX";
                    break;
                case 198:
                    this.number = 198;
                    this.description = "Assimilative Heat Flux";
                    this.unit = "W m-2";
                    this.name = "ASHFL";
                    break;
                // Codes 199 and 200 are rates per day. A change over a period is the rate times
                // the number of days, so 0.5 over 4 days is 2.
                case 199:
                    this.number = 199;
                    this.description = "Surface Temperature Trend";
                    this.unit = "degree per day";
                    this.name = "SSTT";
                    break;
                case 200:
                    this.number = 200;
                    this.description = "Surface Salinity Trend";
                    this.unit = "psu per day";
                    this.name = "SSST";
                    break;
                // Kinetic energy per mass is half the speed squared. A current of 2 m s-1
                // therefore carries 2 J kg-1.
                case 201:
                    this.number = 201;
                    this.description = "Kinetic Energy";
                    this.unit = "J kg-1";
                    this.name = "KENG";
                    break;
                // The salt flux unit "kg m-2s-1" has no space before s-1, unlike the "kg m-2 s-1"
                // in setMoisture. The two strings do not compare equal.
                case 202:
                    this.number = 202;
                    this.description = "Salt Flux";
                    this.unit = "kg m-2s-1";
                    this.name = "SLTFL";
                    break;
                // Codes 242 to 249 raise the exceedance level by ten points per code, and the name
                // suffix matches the level. Code c gives 20 + 10 × (c − 242) percent, so 245 gives
                // 50 and the name TCSRG50.
                case 242:
                    this.number = 242;
                    this.description = "20% Tropical Cyclone Storm Surge Exceedance";
                    this.unit = "m";
                    this.name = "TCSRG20";
                    break;
                case 243:
                    this.number = 243;
                    this.description = "30% Tropical Cyclone Storm Surge Exceedance";
                    this.unit = "m";
                    this.name = "TCSRG30";
                    break;
                case 244:
                    this.number = 244;
                    this.description = "40% Tropical Cyclone Storm Surge Exceedance";
                    this.unit = "m";
                    this.name = "TCSRG40";
                    break;
                case 245:
                    this.number = 245;
                    this.description = "50% Tropical Cyclone Storm Surge Exceedance";
                    this.unit = "m";
                    this.name = "TCSRG50";
                    break;
                case 246:
                    this.number = 246;
                    this.description = "60% Tropical Cyclone Storm Surge Exceedance";
                    this.unit = "m";
                    this.name = "TCSRG60";
                    break;
                case 247:
                    this.number = 247;
                    this.description = "70% Tropical Cyclone Storm Surge Exceedance";
                    this.unit = "m";
                    this.name = "TCSRG70";
                    break;
                case 248:
                    this.number = 248;
                    this.description = "80% Tropical Cyclone Storm Surge Exceedance";
                    this.unit = "m";
                    this.name = "TCSRG80";
                    break;
                case 249:
                    this.number = 249;
                    this.description = "90% Tropical Cyclone Storm Surge Exceedance";
                    this.unit = "m";
                    this.name = "TCSRG90";
                    break;
                // 250 is the highest code listed here; 251 and above leave the fields unset.
                case 250:
                    this.number = 250;
                    this.description = "Extra Tropical Storm Surge Combined Surge and Tide";
                    this.unit = "m";
                    this.name = "ETCWL";
                    break;
            }
        }

        /// <summary>
        /// Covers discipline 10, category 2, with codes 0 to 9 and no gaps. Any code of 10 or more,
        /// or any negative code, leaves 0 and null.
        /// </summary>
        private void setIce(int number)
        {
            // There are ten contiguous codes and no gaps. A caller can check 0 <= n <= 9
            // beforehand and know the lookup will match, which is not possible for the setters
            // whose ranges have holes.
            switch (number)
            {
                // Unit "Proportion" is not the "%" used for cloud cover. A display that chooses
                // formatting from the unit string needs both spellings to treat coverage fields
                // alike.
                case 0:
                    this.number = 0;
                    this.description = "Ice Cover";
                    this.unit = "Proportion";
                    this.name = "ICEC";
                    break;
                case 1:
                    this.number = 1;
                    this.description = "Ice Thickness";
                    this.unit = "m";
                    this.name = "ICETK";
                    break;
                // Direction units here are written "degree True" with a capital T, while setWaves
                // writes "degree true". An ordinal comparison treats these as two different units.
                case 2:
                    this.number = 2;
                    this.description = "Direction of Ice Drift";
                    this.unit = "degree True";
                    this.name = "DICED";
                    break;
                case 3:
                    this.number = 3;
                    this.description = "Speed of Ice Drift";
                    this.unit = "m s-1";
                    this.name = "SICED";
                    break;
                // Codes 4 and 5 are the U and V drift components. Speed is the square root of the
                // sum of their squares, so 0.3 and 0.4 give 0.5 m s-1, the same kind of value code
                // 3 names directly.
                case 4:
                    this.number = 4;
                    this.description = "U-Component of Ice Drift";
                    this.unit = "m s-1";
                    this.name = "UICE";
                    break;
                case 5:
                    this.number = 5;
                    this.description = "V-Component of Ice Drift";
                    this.unit = "m s-1";
                    this.name = "VICE";
                    break;
                // The ice growth rate is in "m s-1". A rate of 1e-7 m s-1 over one day, 86400
                // seconds, adds about 8.6 mm of ice.
                case 6:
                    this.number = 6;
                    this.description = "Ice Growth Rate";
                    this.unit = "m s-1";
                    this.name = "ICEG";
                    break;
                // Divergence in "s-1" is a rate of relative change per second. A value of 1e-6
                // means about 8.6 percent over one day at a constant rate.
                case 7:
                    this.number = 7;
                    this.description = "Ice Divergence";
                    this.unit = "s-1";
                    this.name = "ICED";
                    break;
                // Ice temperature is in "K". Subtracting 273.15 gives Celsius, so 263.15 is -10
                // degrees.
                case 8:
                    this.number = 8;
                    this.description = "Ice Temperature";
                    this.unit = "K";
                    this.name = "ICETMP";
                    break;
                // The internal pressure uses "Pa m", pressure multiplied by a length. That is not
                // the plain "Pa" of the pressure entries in setMass, so code that formats
                // pressures by unit will not match this one.
                case 9:
                    this.number = 9;
                    this.description = "Ice Internal Pressure";
                    this.unit = "Pa m";
                    this.name = "ICEPRS";
                    break;
            }
        }

        /// <summary>
        /// Covers discipline 3, category 0, with only codes 1 and 2. Code 0 and every code above 2
        /// leave Number 0 and null strings.
        /// </summary>
        private void setImageFormatProducts(int number)
        {
            // There are only two cases here. This private setter is called from one place, the
            // discipline-3 branch of the three-argument constructor, and only when category is 0.
            switch (number)
            {
                // Scaled albedo has unit "Numeric". The value is scaled, and this class holds no
                // scale factor, so turning it into a physical albedo needs information from
                // outside Parameter.
                case 1:
                    this.number = 1;
                    this.description = "Scaled Albedo";
                    this.unit = "Numeric";
                    this.name = "SALBEDO";
                    break;
                // Worked example: Parameter(2, 0, 3) gives SBTMP with unit "Numeric", which marks
                // a plain number.
                case 2:
                    this.number = 2;
                    this.description = "Scaled Brightness Temperature";
                    this.unit = "Numeric";
                    this.name = "SBTMP";
                    break;
            }
        }

        /// <summary>
        /// Covers discipline 10, category 1, with codes 0 to 3 and 192 to 195. Codes 4 to 191 and
        /// codes above 195 are misses.
        /// </summary>
        private void setCurrents(int number)
        {
            // Four of the eight codes here are U and V components. No case derives a speed or a
            // direction from them, so a caller with both components must compute the combined
            // value itself.
            switch (number)
            {
                // Unit "degree True" matches setIce's spelling but not setWaves's, so code that
                // groups direction fields by unit string must treat them as equal itself.
                case 0:
                    this.number = 0;
                    this.description = "Current Direction";
                    this.unit = "degree True";
                    this.name = "DIRC";
                    break;
                // Current speed is in "m s-1". Multiplying by about 1.944 gives knots, so 0.5 m
                // s-1 is about 0.97 knots.
                case 1:
                    this.number = 1;
                    this.description = "Current Speed";
                    this.unit = "m s-1";
                    this.name = "SPC";
                    break;
                // Codes 2 and 3 are the U and V current pair in "m s-1". Speed is the square root
                // of the sum of their squares, so 0.6 and 0.8 give 1.0, the kind of value code 1
                // names directly.
                case 2:
                    this.number = 2;
                    this.description = "U-Component of Current";
                    this.unit = "m s-1";
                    this.name = "UOGRD";
                    break;
                case 3:
                    this.number = 3;
                    this.description = "V-Component of Current";
                    this.unit = "m s-1";
                    this.name = "VOGRD";
                    break;
                // Codes 192 to 195 are two more U and V pairs, for the mixed layer and the
                // barotropic flow.
                case 192:
                    this.number = 192;
                    this.description = "Ocean Mixed Layer U Velocity";
                    this.unit = "m s-1";
                    this.name = "OMLU";
                    break;
                case 193:
                    this.number = 193;
                    this.description = "Ocean Mixed Layer V Velocity";
                    this.unit = "m s-1";
                    this.name = "OMLV";
                    break;
                // Codes 194 and 195 form the barotropic pair of velocities. They are kept separate
                // from the mixed-layer pair at 192 and 193 and use the same "m s-1" unit.
                case 194:
                    this.number = 194;
                    this.description = "Barotropic U velocity";
                    this.unit = "m s-1";
                    this.name = "UBARO";
                    break;
                case 195:
                    this.number = 195;
                    this.description = "Barotropic V velocity";
                    this.unit = "m s-1";
                    this.name = "VBARO";
                    break;
            }
        }

        /// <summary>
        /// Covers discipline 10, category 0, with codes 0 to 63 and no gaps, so every number in
        /// that range matches. This is the widest contiguous block of the ocean setters; 64 and
        /// above, and any negative code, leave 0 and null.
        /// </summary>
        private void setWaves(int number)
        {
            // Each code from 0 to 63 has exactly one case. For this category, Number after the
            // call therefore equals the argument whenever the argument lies in that range.
            switch (number)
            {
                // Unit "-" marks a spectrum with no unit. The flat table stores the same spectra
                // with an empty unit string, so neither "-" nor "" alone can serve as the test for
                // "no unit".
                case 0:
                    this.number = 0;
                    this.description = "Wave Spectra (1)";
                    this.unit = "-";
                    this.name = "WVSP1";
                    break;
                case 1:
                    this.number = 1;
                    this.description = "Wave Spectra (2)";
                    this.unit = "-";
                    this.name = "WVSP2";
                    break;
                case 2:
                    this.number = 2;
                    this.description = "Wave Spectra (3)";
                    this.unit = "-";
                    this.name = "WVSP3";
                    break;
                // Worked example: Parameter(3, 0, 10) gives HTSGW in metres, the combined
                // wind-wave and swell height.
                case 3:
                    this.number = 3;
                    this.description = "Significant Height of Combined Wind Waves and Swell";
                    this.unit = "m";
                    this.name = "HTSGW";
                    break;
                // Direction units in this table are written "degree true" in lower case.
                case 4:
                    this.number = 4;
                    this.description = "Direction of Wind Waves";
                    this.unit = "degree true";
                    this.name = "WVDIR";
                    break;
                case 5:
                    this.number = 5;
                    this.description = "Significant Height of Wind Waves";
                    this.unit = "m";
                    this.name = "SHWW";
                    break;
                // Periods are in seconds. A mean period of 8 s corresponds to a frequency of 0.125
                // Hz.
                case 6:
                    this.number = 6;
                    this.description = "Mean Period of Wind Waves";
                    this.unit = "s";
                    this.name = "MPWW";
                    break;
                case 7:
                    this.number = 7;
                    this.description = "Direction of Swell Waves";
                    this.unit = "degree true";
                    this.name = "SWDIR";
                    break;
                // Codes 3, 5 and 8 give combined, wind-wave and swell heights in metres, named
                // HTSGW, SHWW and SWELL.
                case 8:
                    this.number = 8;
                    this.description = "Significant Height of Swell Waves";
                    this.unit = "m";
                    this.name = "SWELL";
                    break;
                case 9:
                    this.number = 9;
                    this.description = "Mean Period of Swell Waves";
                    this.unit = "s";
                    this.name = "SWPER";
                    break;
                // Codes 10 to 13 pair a direction with a mean period, first for the primary wave
                // and then for the secondary wave.
                case 10:
                    this.number = 10;
                    this.description = "Primary Wave Direction";
                    this.unit = "degree true";
                    this.name = "DIRPW";
                    break;
                case 11:
                    this.number = 11;
                    this.description = "Primary Wave Mean Period";
                    this.unit = "s";
                    this.name = "PERPW";
                    break;
                case 12:
                    this.number = 12;
                    this.description = "Secondary Wave Direction";
                    this.unit = "degree true";
                    this.name = "DIRSW";
                    break;
                case 13:
                    this.number = 13;
                    this.description = "Secondary Wave Mean Period";
                    this.unit = "s";
                    this.name = "PERSW";
                    break;
                // The direction of combined wind waves and swell is stored, like the other wave
                // directions here, as "degree true", a bearing measured from true north.
                case 14:
                    this.number = 14;
                    this.description = "Direction of Combined Wind Waves and Swell";
                    this.unit = "degree true";
                    this.name = "WWSDIR";
                    break;
                case 15:
                    this.number = 15;
                    this.description = "Mean Period of Combined Wind Waves and Swell";
                    this.unit = "s";
                    this.name = "MWSPER";
                    break;
                // The drag coefficient over waves has unit "-". setMomentum's drag coefficient CD
                // uses "Numeric" or "non-dim", so three spellings mark a unitless value across the
                // tables.
                case 16:
                    this.number = 16;
                    this.description = "Coefficient of Drag With Waves";
                    this.unit = "-";
                    this.name = "CDWW";
                    break;
                // FRICV is also produced by setMomentum at codes 30 and 197 and by the flat table
                // at Parameter(253). The name alone does not show which table was used.
                case 17:
                    this.number = 17;
                    this.description = "Friction Velocity";
                    this.unit = "m s-1";
                    this.name = "FRICV";
                    break;
                // Stress is in "N m-2". Code 19 holds the normalised form with unit "-".
                case 18:
                    this.number = 18;
                    this.description = "Wave Stress";
                    this.unit = "N m-2";
                    this.name = "WSTR";
                    break;
                case 19:
                    this.number = 19;
                    this.description = "Normalised Waves Stress";
                    this.unit = "-";
                    this.name = "NWSTR";
                    break;
                // Mean square slope is a pure ratio with unit "-". A value of 0.01 corresponds to
                // a root-mean-square slope of 0.1.
                case 20:
                    this.number = 20;
                    this.description = "Mean Square Slope of Waves";
                    this.unit = "-";
                    this.name = "MSSW";
                    break;
                // Codes 21 and 22 form the U and V pair of surface Stokes drift in "m s-1".
                case 21:
                    this.number = 21;
                    this.description = "U-component Surface Stokes Drift";
                    this.unit = "m s-1";
                    this.name = "USSD";
                    break;
                case 22:
                    this.number = 22;
                    this.description = "V-component Surface Stokes Drift";
                    this.unit = "m s-1";
                    this.name = "VSSD";
                    break;
                case 23:
                    this.number = 23;
                    this.description = "Period of Maximum Individual Wave Height";
                    this.unit = "s";
                    this.name = "PMAXWH";
                    break;
                // Code 24 gives the largest single wave height and code 23 gives its period. These
                // are separate from the significant height at code 3.
                case 24:
                    this.number = 24;
                    this.description = "Maximum Individual Wave Height";
                    this.unit = "m";
                    this.name = "MAXWH";
                    break;
                // Codes 25 to 27 are inverse frequencies, so they are stored in seconds. An
                // inverse mean frequency of 0.1 Hz is 10 s.
                case 25:
                    this.number = 25;
                    this.description = "Inverse Mean Wave Frequency";
                    this.unit = "s";
                    this.name = "IMWF";
                    break;
                case 26:
                    this.number = 26;
                    this.description = "Inverse Mean Frequency of The Wind Waves";
                    this.unit = "s";
                    this.name = "IMFWW";
                    break;
                case 27:
                    this.number = 27;
                    this.description = "Inverse Mean Frequency of The Total Swell";
                    this.unit = "s";
                    this.name = "IMFTSW";
                    break;
                // Codes 28 to 30 repeat the split into all waves, wind waves and total swell used
                // by codes 25 to 27 and 34 to 36. Every entry of these triples is in seconds.
                case 28:
                    this.number = 28;
                    this.description = "Mean Zero-Crossing Wave Period";
                    this.unit = "s";
                    this.name = "MZWPER";
                    break;
                case 29:
                    this.number = 29;
                    this.description = "Mean Zero-Crossing Period of The Wind Waves";
                    this.unit = "s";
                    this.name = "MZPWW";
                    break;
                case 30:
                    this.number = 30;
                    this.description = "Mean Zero-Crossing Period of The Total Swell";
                    this.unit = "s";
                    this.name = "MZPTSW";
                    break;
                // The directional widths at codes 31 to 33 are unitless and marked "-", unlike the
                // spreads in "degree" at codes 53, 58 and 59.
                case 31:
                    this.number = 31;
                    this.description = "Wave Directional Width";
                    this.unit = "-";
                    this.name = "WDIRW";
                    break;
                case 32:
                    this.number = 32;
                    this.description = "Directional Width of The Wind Waves";
                    this.unit = "-";
                    this.name = "DIRWWW";
                    break;
                case 33:
                    this.number = 33;
                    this.description = "Directional Width of The Total Swell";
                    this.unit = "-";
                    this.name = "DIRWTS";
                    break;
                // The peak period is the period at the spectral peak. Code 34 covers all waves,
                // code 35 wind waves and code 36 total swell.
                case 34:
                    this.number = 34;
                    this.description = "Peak Wave Period";
                    this.unit = "s";
                    this.name = "PWPER";
                    break;
                case 35:
                    this.number = 35;
                    this.description = "Peak Period of The Wind Waves";
                    this.unit = "s";
                    this.name = "PPERWW";
                    break;
                case 36:
                    this.number = 36;
                    this.description = "Peak Period of The Total Swell";
                    this.unit = "s";
                    this.name = "PPERTS";
                    break;
                // Codes 37 and 38 are altimeter wave heights in metres. They are kept apart from
                // the model heights at codes 3 and 50.
                case 37:
                    this.number = 37;
                    this.description = "Altimeter Wave Height";
                    this.unit = "m";
                    this.name = "ALTWH";
                    break;
                case 38:
                    this.number = 38;
                    this.description = "Altimeter Corrected Wave Height";
                    this.unit = "m";
                    this.name = "ALCWH";
                    break;
                // This relative correction has unit "-". A stored 0.05 stands for five percent.
                case 39:
                    this.number = 39;
                    this.description = "Altimeter Range Relative Correction";
                    this.unit = "-";
                    this.name = "ALRRC";
                    break;
                // Codes 40 and 41 pair a wind speed in "m s-1" with a direction in "degree true".
                case 40:
                    this.number = 40;
                    this.description = "10 Metre Neutral Wind Speed Over Waves";
                    this.unit = "m s-1";
                    this.name = "MNWSOW";
                    break;
                case 41:
                    this.number = 41;
                    this.description = "10 Metre Wind Direction Over Waves";
                    this.unit = "degree true";
                    this.name = "MWDIRW";
                    break;
                case 42:
                    this.number = 42;
                    this.description = "Wave Engery Spectrum";
                    this.unit = "m-2s rad-1";
                    this.name = "WESP";
                    break;
                case 43:
                    this.number = 43;
                    this.description = "Kurtosis of The Sea Surface Elevation Due to Waves";
                    this.unit = "-";
                    this.name = "KSSEDW";
                    break;
                case 44:
                    this.number = 44;
                    this.description = "Benjamin-Feir Index";
                    this.unit = "-";
                    this.name = "BENINX";
                    break;
                case 45:
                    this.number = 45;
                    this.description = "Spectral Peakedness Factor";
                    this.unit = "s-1";
                    this.name = "SPFTR";
                    break;
                case 46:
                    this.number = 46;
                    this.description = "2-Dimension Spectral Energy Density E(f,?)";
                    this.unit = "m s-2";
                    this.name = "2DSED";
                    break;
                case 47:
                    this.number = 47;
                    this.description = "Frequency Spectral Energy Density";
                    this.unit = "m s-2";
                    this.name = "FSEED";
                    break;
                case 48:
                    this.number = 48;
                    this.description = "Directional Spectral Energy Density";
                    this.unit = "m s-2";
                    this.name = "DIRSED";
                    break;
                // Code 49 is the only case in this switch that stores empty strings. A lookup that
                // matches can still return Name and Unit equal to "", which is different from the
                // null of a miss and from the "undefined" of a fallback.
                case 49:
                    this.number = 49;
                    this.description = "Reserved";
                    this.unit = "";
                    this.name = "";
                    break;
                // Code 50, HSIGN, is a second significant-height entry next to HTSGW at code 3. A
                // search by name for one will not find the other.
                case 50:
                    this.number = 50;
                    this.description = "Significant Wave Height";
                    this.unit = "m";
                    this.name = "HSIGN";
                    break;
                // The peak direction uses "degree true", like the other wave bearings here, not
                // the plain "degree" that code 53 uses for a spread.
                case 51:
                    this.number = 51;
                    this.description = "Peak Direction";
                    this.unit = "degree true";
                    this.name = "PKDIR";
                    break;
                // Wave steepness uses lower-case "proportion", while setIce and setCloud write
                // "Proportion". An ordinal string comparison treats the two as different units.
                case 52:
                    this.number = 52;
                    this.description = "Wave Steepness";
                    this.unit = "proportion";
                    this.name = "MNSTP";
                    break;
                // The spreads at codes 53, 58 and 59 use plain "degree". They are angular widths,
                // not bearings, so code that rotates or labels directions from north should not
                // treat them as directions.
                case 53:
                    this.number = 53;
                    this.description = "Mean Wave Directional Spread";
                    this.unit = "degree";
                    this.name = "DMSPR";
                    break;
                case 54:
                    this.number = 54;
                    this.description = "Wind-Forced Fraction of the Wave Spectrum";
                    this.unit = "proportion";
                    this.name = "WFFRAC";
                    break;
                case 55:
                    this.number = 55;
                    this.description = "Energy Mean Wave Period (TMM1)";
                    this.unit = "s";
                    this.name = "TEMM1";
                    break;
                // Codes 56 and 57 are mean directions from the first and second directional
                // moments. Codes 58 and 59 are the matching spreads, so each moment has a
                // direction and a spread.
                case 56:
                    this.number = 56;
                    this.description = "First Directional Moments Mean Wave Direction";
                    this.unit = "degree true";
                    this.name = "DIR11";
                    break;
                case 57:
                    this.number = 57;
                    this.description = "Second Directional Moments Mean Wave Direction";
                    this.unit = "degree true";
                    this.name = "DIR22";
                    break;
                case 58:
                    this.number = 58;
                    this.description = "First Directional Moments Mean Directional Spread";
                    this.unit = "degree";
                    this.name = "DSPR11";
                    break;
                case 59:
                    this.number = 59;
                    this.description = "Second Directional Moments Mean Directional Spread";
                    this.unit = "degree";
                    this.name = "DSPR22";
                    break;
                // The mean wave length is in metres. Dividing it by a period such as PWPER gives a
                // speed, so 100 m over 10 s is 10 m s-1.
                case 60:
                    this.number = 60;
                    this.description = "Mean Wave Length";
                    this.unit = "m";
                    this.name = "WLEN";
                    break;
                // Codes 61 to 63 give the three radiation stress components, all in "N m-2".
                case 61:
                    this.number = 61;
                    this.description = "Sxx Component Radiation Stress";
                    this.unit = "N m-2";
                    this.name = "RDSXX";
                    break;
                case 62:
                    this.number = 62;
                    this.description = "Syy Component Radiation Stress";
                    this.unit = "N m-2";
                    this.name = "RDSYY";
                    break;
                // Sxy is the off-diagonal component. Together with Sxx and Syy it completes the
                // symmetric two-by-two radiation stress tensor, all in "N m-2".
                case 63:
                    this.number = 63;
                    this.description = "Sxy Component Radiation Stress";
                    this.unit = "N m-2";
                    this.name = "RDSXY";
                    break;
            }
        }

        /// <summary>
        /// Covers discipline 0, category 19, with codes 0 to 26, 192 to 222 and 232 to 234. Codes
        /// 27 to 191 and 223 to 231 have no case and leave 0 and null.
        /// </summary>
        private void setPhysicalAtmosphericProperties(int number)
        {
            // The largest gaps are 27 to 191 and 223 to 231. A loop that walks the codes upward
            // from 0 sees 27 matches and then a long run of misses.
            switch (number)
            {
                // VIS also comes from the flat table at Parameter(20), with the same name and unit
                // "m".
                case 0:
                    this.number = 0;
                    this.description = "Visibility";
                    this.unit = "m";
                    this.name = "VIS";
                    break;
                // Albedo is a percentage here, so 30 means 0.3 of the incoming radiation is
                // reflected. The flat table's Parameter(84) uses the same "%".
                case 1:
                    this.number = 1;
                    this.description = "Albedo";
                    this.unit = "%";
                    this.name = "ALBDO";
                    break;
                // The thunderstorm probability is in "%". The flat table has TSTM at
                // Parameter(60), also in "%".
                case 2:
                    this.number = 2;
                    this.description = "Thunderstorm Probability";
                    this.unit = "%";
                    this.name = "TSTM";
                    break;
                case 3:
                    this.number = 3;
                    this.description = "Mixed Layer Depth";
                    this.unit = "m";
                    this.name = "MIXHT";
                    break;
                // A unit of the form "See Table 4.206" means the value is a code from another
                // table, not a measured amount. Showing the number with this string as a suffix
                // would not produce a readable quantity.
                case 4:
                    this.number = 4;
                    this.description = "Volcanic Ash";
                    this.unit = "See Table 4.206";
                    this.name = "VOLASH";
                    break;
                // The top and base of icing, codes 5 and 6, are both in metres. The layer
                // thickness is top minus base, so 4000 and 2500 give 1500 m.
                case 5:
                    this.number = 5;
                    this.description = "Icing Top";
                    this.unit = "m";
                    this.name = "ICIT";
                    break;
                case 6:
                    this.number = 6;
                    this.description = "Icing Base";
                    this.unit = "m";
                    this.name = "ICIB";
                    break;
                case 7:
                    this.number = 7;
                    this.description = "Icing";
                    this.unit = "See Table 4.207";
                    this.name = "ICI";
                    break;
                // The turbulence top and base, codes 8 and 9, follow the icing pair at codes 5 and
                // 6, in metres.
                case 8:
                    this.number = 8;
                    this.description = "Turbulence Top";
                    this.unit = "m";
                    this.name = "TURBT";
                    break;
                case 9:
                    this.number = 9;
                    this.description = "Turbulence Base";
                    this.unit = "m";
                    this.name = "TURBB";
                    break;
                case 10:
                    this.number = 10;
                    this.description = "Turbulence";
                    this.unit = "See Table 4.208";
                    this.name = "TURB";
                    break;
                // TKE is in "J kg-1". The flat table's Parameter(158) has the same name, spelled
                // "J/kg".
                case 11:
                    this.number = 11;
                    this.description = "Turbulent Kinetic Energy";
                    this.unit = "J kg-1";
                    this.name = "TKE";
                    break;
                case 12:
                    this.number = 12;
                    this.description = "Planetary Boundary Layer Regime";
                    this.unit = "See Table 4.209";
                    this.name = "PBLREG";
                    break;
                case 13:
                    this.number = 13;
                    this.description = "Contrail Intensity";
                    this.unit = "See Table 4.210";
                    this.name = "CONTI";
                    break;
                case 14:
                    this.number = 14;
                    this.description = "Contrail Engine Type";
                    this.unit = "See Table 4.211";
                    this.name = "CONTET";
                    break;
                // The contrail top and base, codes 15 and 16, give a layer in metres, like the
                // icing and turbulence pairs.
                case 15:
                    this.number = 15;
                    this.description = "Contrail Top";
                    this.unit = "m";
                    this.name = "CONTT";
                    break;
                case 16:
                    this.number = 16;
                    this.description = "Contrail Base";
                    this.unit = "m";
                    this.name = "CONTB";
                    break;
                case 17:
                    this.number = 17;
                    this.description = "Maximum Snow Albedosee Note 1";
                    this.unit = "%";
                    this.name = "MXSALB";
                    break;
                case 18:
                    this.number = 18;
                    this.description = "Snow-Free Albedo";
                    this.unit = "%";
                    this.name = "SNFALB";
                    break;
                case 19:
                    this.number = 19;
                    this.description = "Snow Albedo";
                    this.unit = "%";
                    this.name = "SALBD";
                    break;
                // Code 20 has the description "Icing", as code 7 does, but its unit is "%" and its
                // name is ICIP. Description alone cannot tell the probability from the category
                // field.
                case 20:
                    this.number = 20;
                    this.description = "Icing";
                    this.unit = "%";
                    this.name = "ICIP";
                    break;
                // Codes 21 and 22 are turbulence probabilities in "%". They are distinct from the
                // category-valued TURB at code 10.
                case 21:
                    this.number = 21;
                    this.description = "In-Cloud Turbulence";
                    this.unit = "%";
                    this.name = "CTP";
                    break;
                case 22:
                    this.number = 22;
                    this.description = "Clear Air Turbulence (CAT)";
                    this.unit = "%";
                    this.name = "CAT";
                    break;
                case 23:
                    this.number = 23;
                    this.description = "Supercooled Large Droplet (SLD) Probabilitysee Note 2";
                    this.unit = "%";
                    this.name = "SLDP";
                    break;
                case 24:
                    this.number = 24;
                    this.description = "Convective Turbulent Kinetic Energy";
                    this.unit = "J kg-1";
                    this.name = "CONTKE";
                    break;
                // Code 25 stores an empty unit string, not null. A check for a missing unit has to
                // test for "" as well.
                case 25:
                    this.number = 25;
                    this.description = "Weather Interpretation ww (WMO)";
                    this.unit = "";
                    this.name = "WIWW";
                    break;
                case 26:
                    this.number = 26;
                    this.description = "Convective Outlook";
                    this.unit = "See Table 4.224";
                    this.name = "CONVO";
                    break;
                // Codes 192 and 193 repeat the names MXSALB and SNFALB used at codes 17 and 18.
                // Name alone cannot show which of the two codes was read.
                case 192:
                    this.number = 192;
                    this.description = "Maximum Snow Albedo";
                    this.unit = "%";
                    this.name = "MXSALB";
                    break;
                case 193:
                    this.number = 193;
                    this.description = "Snow-Free Albedo";
                    this.unit = "%";
                    this.name = "SNFALB";
                    break;
                // Codes 194 to 196 carry the unit "categorical". Besides the "See Table" and "Code
                // table" forms, this is another way the tables mark a value that is not a measured
                // amount.
                case 194:
                    this.number = 194;
                    // Descriptions 194 to 196 end with a space, kept as stored.
                    this.description = "Slight risk convective outlook ";
                    this.unit = "categorical";
                    this.name = "SRCONO";
                    break;
                case 195:
                    this.number = 195;
                    this.description = "Moderate risk convective outlook ";
                    this.unit = "categorical";
                    this.name = "MRCONO";
                    break;
                case 196:
                    this.number = 196;
                    this.description = "High risk convective outlook ";
                    this.unit = "categorical";
                    this.name = "HRCONO";
                    break;
                // Codes 197 to 202 are probabilities in "%". Codes 197 to 199 are the general ones
                // and codes 200 to 202 the significant ones, in the same tornado, hail, wind
                // order.
                case 197:
                    this.number = 197;
                    this.description = "Tornado probability";
                    this.unit = "%";
                    this.name = "TORPROB";
                    break;
                case 198:
                    this.number = 198;
                    this.description = "Hail probability";
                    this.unit = "%";
                    this.name = "HAILPROB";
                    break;
                case 199:
                    this.number = 199;
                    this.description = "Wind probability";
                    this.unit = "%";
                    this.name = "WINDPROB";
                    break;
                case 200:
                    this.number = 200;
                    this.description = "Significant Tornado probability";
                    this.unit = "%";
                    this.name = "STORPROB";
                    break;
                case 201:
                    this.number = 201;
                    this.description = "Significant Hail probability";
                    this.unit = "%";
                    this.name = "SHAILPRO";
                    break;
                case 202:
                    this.number = 202;
                    this.description = "Significant Wind probability";
                    this.unit = "%";
                    this.name = "SWINDPRO";
                    break;
                // Unit "Code table 4.222" marks a category value rather than a quantity, the same
                // as codes 220 and 222.
                case 203:
                    this.number = 203;
                    this.description = "Categorical Thunderstorm";
                    this.unit = "Code table 4.222";
                    this.name = "TSTMC";
                    break;
                // The unit "integer" marks a count. The flat table gives the same name at
                // Parameter(209), also as "integer".
                case 204:
                    this.number = 204;
                    this.description = "Number of mixed layers next to surface";
                    this.unit = "integer";
                    this.name = "MIXLY";
                    break;
                // Codes 205 to 210 store an empty unit string. After a match, a Unit equal to ""
                // does not mean the lookup failed.
                case 205:
                    this.number = 205;
                    this.description = "Flight Category";
                    this.unit = "";
                    this.name = "FLGHT";
                    break;
                case 206:
                    this.number = 206;
                    this.description = "Confidence - Ceiling";
                    this.unit = "";
                    this.name = "CICEL";
                    break;
                case 207:
                    this.number = 207;
                    this.description = "Confidence - Visibility";
                    this.unit = "";
                    this.name = "CIVIS";
                    break;
                case 208:
                    this.number = 208;
                    this.description = "Confidence - Flight Category";
                    this.unit = "";
                    this.name = "CIFLT";
                    break;
                case 209:
                    this.number = 209;
                    this.description = "Low-Level aviation interest";
                    this.unit = "";
                    this.name = "LAVNI";
                    break;
                case 210:
                    this.number = 210;
                    this.description = "High-Level aviation interest";
                    this.unit = "";
                    this.name = "HAVNI";
                    break;
                // Codes 211 to 214 split albedo by band, visible or near IR, and by sky, black or
                // white. All four are in "%".
                case 211:
                    this.number = 211;
                    this.description = "Visible, Black Sky Albedo";
                    this.unit = "%";
                    this.name = "SBSALB";
                    break;
                case 212:
                    this.number = 212;
                    this.description = "Visible, White Sky Albedo";
                    this.unit = "%";
                    this.name = "SWSALB";
                    break;
                case 213:
                    this.number = 213;
                    this.description = "Near IR, Black Sky Albedo";
                    this.unit = "%";
                    this.name = "NBSALB";
                    break;
                case 214:
                    this.number = 214;
                    this.description = "Near IR, White Sky Albedo";
                    this.unit = "%";
                    this.name = "NWSALB";
                    break;
                case 215:
                    this.number = 215;
                    this.description = "Total Probability of Severe Thunderstorms (Days 2,3)";
                    this.unit = "%";
                    this.name = "PRSVR";
                    break;
                case 216:
                    this.number = 216;
                    this.description = "Total Probability of Extreme Severe Thunderstorms (Days 2,3)";
                    this.unit = "%";
                    this.name = "PRSIGSVR";
                    break;
                case 217:
                    this.number = 217;
                    this.description = "Supercooled Large Droplet (SLD) Icingsee Note 2";
                    this.unit = "See Table 4.207";
                    this.name = "SIPD";
                    break;
                // Emissivity has an empty unit here. Codes 218 and 219 join codes 205 to 210 and
                // code 25 as matched entries with Unit "".
                case 218:
                    this.number = 218;
                    this.description = "Radiative emissivity";
                    this.unit = "";
                    this.name = "EPSR";
                    break;
                case 219:
                    this.number = 219;
                    this.description = "Turbulence Potential Forecast Index";
                    this.unit = "";
                    this.name = "TPFI";
                    break;
                case 220:
                    this.number = 220;
                    this.description = "Categorical Severe Thunderstorm";
                    this.unit = "Code table 4.222";
                    this.name = "SVRTS";
                    break;
                // The probability of convection sits between two "Code table 4.222" entries. Only
                // its "%" unit shows that it is a probability and not a category.
                case 221:
                    this.number = 221;
                    this.description = "Probability of Convection";
                    this.unit = "%";
                    this.name = "PROCON";
                    break;
                case 222:
                    this.number = 222;
                    this.description = "Convection Potential";
                    this.unit = "Code table 4.222";
                    this.name = "CONVP";
                    break;
                // Code 232 follows 222, with no cases in between.
                case 232:
                    this.number = 232;
                    this.description = "Volcanic Ash Forecast Transport and Dispersion";
                    // The unit "log10 (kg m-3)" means the value is a base-10 logarithm. A value of
                    // -6 is 10 to the power -6 kg m-3, one milligram per cubic metre.
                    this.unit = "log10 (kg m-3)";
                    this.name = "VAFTD";
                    break;
                // Codes 233 and 234 use "non-dim". Elsewhere the tables write "Numeric", "-" or ""
                // for unitless values, so no single string identifies them all.
                case 233:
                    this.number = 233;
                    this.description = "Icing probability";
                    this.unit = "non-dim";
                    this.name = "ICPRB";
                    break;
                case 234:
                    this.number = 234;
                    this.description = "Icing severity";
                    this.unit = "non-dim";
                    this.name = "ICSEV";
                    break;
            }
        }

        /// <summary>
        /// Covers discipline 0, category 6, with codes 0 to 33 and 192 to 201. Codes 192 to 199
        /// repeat the names of codes 14 to 21, so two different Numbers can give the same Name.
        /// </summary>
        private void setCloud(int number)
        {
            // Codes 192 to 199 repeat codes 14 to 21 in order, so code c in that block shares its
            // name with code c minus 178. For example, 195 maps to 17, TCOND.
            switch (number)
            {
                // Cloud ice in "kg m-2" is a column amount. The flat table gives CICE at
                // Parameter(58) with "kg/m2".
                case 0:
                    this.number = 0;
                    this.description = "Cloud Ice";
                    this.unit = "kg m-2";
                    this.name = "CICE";
                    break;
                // Worked example: Parameter(1, 6, 0) gives TCDC in "%".
                case 1:
                    this.number = 1;
                    this.description = "Total Cloud Cover";
                    this.unit = "%";
                    this.name = "TCDC";
                    break;
                // Cover values in "%" run from 0 to 100. Dividing by 100 gives the fraction that
                // "Proportion" fields such as setIce's ICEC use.
                case 2:
                    this.number = 2;
                    this.description = "Convective Cloud Cover";
                    this.unit = "%";
                    this.name = "CDCON";
                    break;
                // Codes 3 to 5 split cloud cover into low, medium and high layers. Their
                // descriptions end with '*', kept as stored.
                case 3:
                    this.number = 3;
                    this.description = "Low Cloud Cover*";
                    this.unit = "%";
                    this.name = "LCDC";
                    break;
                case 4:
                    this.number = 4;
                    this.description = "Medium Cloud Cover*";
                    this.unit = "%";
                    this.name = "MCDC";
                    break;
                case 5:
                    this.number = 5;
                    this.description = "High Cloud Cover*";
                    this.unit = "%";
                    this.name = "HCDC";
                    break;
                // Cloud water is a column amount in "kg m-2". The flat table has CWAT at
                // Parameter(76) with "kg/m2".
                case 6:
                    this.number = 6;
                    this.description = "Cloud Water";
                    this.unit = "kg m-2";
                    this.name = "CWAT";
                    break;
                case 7:
                    this.number = 7;
                    this.description = "Cloud Amount";
                    this.unit = "%";
                    this.name = "CDCA";
                    break;
                // Cloud type stores a table reference as its unit, so the field holds category
                // codes rather than amounts.
                case 8:
                    this.number = 8;
                    this.description = "Cloud Type";
                    this.unit = "See Table 4.203";
                    this.name = "CDCT";
                    break;
                case 9:
                    this.number = 9;
                    this.description = "Thunderstorm Maximum Tops";
                    this.unit = "m";
                    this.name = "TMAXT";
                    break;
                case 10:
                    this.number = 10;
                    this.description = "Thunderstorm Coverage";
                    this.unit = "See Table 4.204";
                    this.name = "THUNC";
                    break;
                case 11:
                    this.number = 11;
                    this.description = "Cloud Base";
                    this.unit = "m";
                    this.name = "CDCB";
                    break;
                case 12:
                    this.number = 12;
                    this.description = "Cloud Top";
                    this.unit = "m";
                    this.name = "CDCT";
                    break;
                // The ceiling height is in metres. At about 3.28 feet per metre, 300 m is roughly
                // 984 feet.
                case 13:
                    this.number = 13;
                    this.description = "Ceiling";
                    this.unit = "m";
                    this.name = "CEIL";
                    break;
                case 14:
                    this.number = 14;
                    this.description = "Non-Convective Cloud Cover";
                    this.unit = "%";
                    this.name = "CDLYR";
                    break;
                case 15:
                    this.number = 15;
                    this.description = "Cloud Work Function";
                    this.unit = "J kg-1";
                    this.name = "CWORK";
                    break;
                case 16:
                    this.number = 16;
                    this.description = "Convective Cloud Efficiency";
                    this.unit = "Proportion";
                    this.name = "CUEFI";
                    break;
                case 17:
                    this.number = 17;
                    this.description = "Total Condensate";
                    this.unit = "kg kg-1";
                    this.name = "TCOND";
                    break;
                case 18:
                    this.number = 18;
                    this.description = "Total Column-Integrated Cloud Water";
                    this.unit = "kg m-2";
                    this.name = "TCOLW";
                    break;
                case 19:
                    this.number = 19;
                    this.description = "Total Column-Integrated Cloud Ice";
                    this.unit = "kg m-2";
                    this.name = "TCOLI";
                    break;
                case 20:
                    this.number = 20;
                    this.description = "Total Column-Integrated Condensate";
                    this.unit = "kg m-2";
                    this.name = "TCOLC";
                    break;
                // The ice fraction uses "Proportion" here and "non-dim" at code 199, so one name
                // carries two unit spellings.
                case 21:
                    this.number = 21;
                    this.description = "Ice fraction of total condensate";
                    this.unit = "Proportion";
                    this.name = "FICE";
                    break;
                // Cloud Cover at code 22 has a different name from TCDC at code 1, although both
                // are in "%". A display that lists cloud cover should not assume a single name.
                case 22:
                    this.number = 22;
                    this.description = "Cloud Cover";
                    this.unit = "%";
                    this.name = "CDCC";
                    break;
                case 23:
                    this.number = 23;
                    this.description = "Cloud Ice Mixing Ratio";
                    this.unit = "kg kg-1";
                    this.name = "CDCIMR";
                    break;
                // Sunshine is "Numeric", unlike Sunshine Duration at code 33, which is in seconds:
                // 3600 there is one hour.
                case 24:
                    this.number = 24;
                    this.description = "Sunshine";
                    this.unit = "Numeric";
                    this.name = "SUNS";
                    break;
                case 25:
                    this.number = 25;
                    this.description = "Horizontal Extent of Cumulonimbus (CB)";
                    this.unit = "%";
                    this.name = "CBHE";
                    break;
                case 26:
                    this.number = 26;
                    this.description = "Height of Convective Cloud Base";
                    this.unit = "m";
                    this.name = "HCONCB";
                    break;
                case 27:
                    this.number = 27;
                    this.description = "Height of Convective Cloud Top";
                    this.unit = "m";
                    this.name = "HCONCT";
                    break;
                // Codes 28 and 29 are counts per kilogram of air ("kg-1"), and codes 30 and 31 are
                // counts per cubic metre ("m-3"). Multiplying a per-kilogram count by the air
                // density in kg m-3 gives the per-volume count.
                case 28:
                    this.number = 28;
                    this.description = "Number Concentration of Cloud Droplets";
                    this.unit = "kg-1";
                    this.name = "NCONCD";
                    break;
                case 29:
                    this.number = 29;
                    this.description = "Number Concentration of Cloud Ice";
                    this.unit = "kg-1";
                    this.name = "NCCICE";
                    break;
                case 30:
                    this.number = 30;
                    this.description = "Number Density of Cloud Droplets";
                    this.unit = "m-3";
                    this.name = "NDENCD";
                    break;
                case 31:
                    this.number = 31;
                    this.description = "Number Density of Cloud Ice";
                    this.unit = "m-3";
                    this.name = "NDCICE";
                    break;
                // The description ends with a space and the unit is "Numeric". This entry
                // therefore matches neither the text "Fraction of Cloud Cover" exactly nor the "%"
                // of TCDC.
                case 32:
                    this.number = 32;
                    this.description = "Fraction of Cloud Cover ";
                    this.unit = "Numeric";
                    this.name = "FRACCC";
                    break;
                case 33:
                    this.number = 33;
                    this.description = "Sunshine Duration";
                    this.unit = "s";
                    this.name = "SUNSD";
                    break;
                // Code 192 repeats code 14's description and the name CDLYR, but keeps its own
                // Number.
                case 192:
                    this.number = 192;
                    this.description = "Non-Convective Cloud Cover";
                    this.unit = "%";
                    this.name = "CDLYR";
                    break;
                // Code 193 matches code 15 in everything but Number.
                case 193:
                    this.number = 193;
                    this.description = "Cloud Work Function";
                    this.unit = "J kg-1";
                    this.name = "CWORK";
                    break;
                // Code 194 repeats code 16's name, CUEFI, but uses unit "non-dim" where code 16
                // uses "Proportion". The unit depends on the code, not on the name.
                case 194:
                    this.number = 194;
                    this.description = "Convective Cloud Efficiency";
                    this.unit = "non-dim";
                    this.name = "CUEFI";
                    break;
                case 195:
                    this.number = 195;
                    this.description = "Total Condensate";
                    this.unit = "kg kg-1";
                    this.name = "TCOND";
                    break;
                case 196:
                    this.number = 196;
                    this.description = "Total Column-Integrated Cloud Water";
                    this.unit = "kg m-2";
                    this.name = "TCOLW";
                    break;
                case 197:
                    this.number = 197;
                    this.description = "Total Column-Integrated Cloud Ice";
                    this.unit = "kg m-2";
                    this.name = "TCOLI";
                    break;
                case 198:
                    this.number = 198;
                    this.description = "Total Column-Integrated Condensate";
                    this.unit = "kg m-2";
                    this.name = "TCOLC";
                    break;
                case 199:
                    this.number = 199;
                    this.description = "Ice fraction of total condensate";
                    this.unit = "non-dim";
                    this.name = "FICE";
                    break;
                // Code 200 has no lower-numbered twin in this switch.
                case 200:
                    this.number = 200;
                    this.description = "Convective Cloud Mass Flux";
                    // The mass flux is given as a pressure rate, the same unit as vertical
                    // velocity in pressure coordinates. The flat table's Parameter(231) writes it
                    // as "Pa/s".
                    this.unit = "Pa s-1";
                    this.name = "MFLUX";
                    break;
                // Code 201 repeats code 33 in seconds and keeps its own Number.
                case 201:
                    this.number = 201;
                    this.description = "Sunshine Duration";
                    this.unit = "s";
                    this.name = "SUNSD";
                    break;
            }
        }

        /// <summary>
        /// Covers discipline 0, category 5, with codes 0 to 6 and 192 to 197.
        /// </summary>
        private void setLongWaveRadiation(int number)
        {
            // Every entry here except code 194 is in "W m-2". Code 194 is a heating rate in "K
            // s-1", and multiplying it by 86400 gives kelvin per day, so 2e-5 is about 1.7 K per
            // day.
            switch (number)
            {
                // Codes 0 to 2 carry a '*' suffix in their descriptions, kept as stored.
                case 0:
                    this.number = 0;
                    this.description = "Net Long-Wave Radiation Flux (Surface)*";
                    this.unit = "W m-2";
                    this.name = "NLWRS";
                    break;
                case 1:
                    this.number = 1;
                    this.description = "Net Long-Wave Radiation Flux (Top of Atmosphere)*";
                    this.unit = "W m-2";
                    this.name = "NLWRT";
                    break;
                case 2:
                    this.number = 2;
                    this.description = "Long-Wave Radiation Flux*";
                    this.unit = "W m-2";
                    this.name = "LWAVR";
                    break;
                case 3:
                    this.number = 3;
                    this.description = "Downward Long-Wave Rad. Flux";
                    this.unit = "W m-2";
                    this.name = "DLWRF";
                    break;
                // The downward flux of code 3 and this upward flux differ by a net flux, the
                // quantity code 5 names. For example, 350 and 400 differ by 50 W m-2.
                case 4:
                    this.number = 4;
                    this.description = "Upward Long-Wave Rad. Flux";
                    this.unit = "W m-2";
                    this.name = "ULWRF";
                    break;
                case 5:
                    this.number = 5;
                    this.description = "Net Long-Wave Radiation Flux";
                    this.unit = "W m-2";
                    this.name = "NLWRF";
                    break;
                case 6:
                    this.number = 6;
                    this.description = "Net Long-Wave Radiation Flux, Clear Sky";
                    this.unit = "W m-2";
                    this.name = "NLWRCS";
                    break;
                // Codes 192 and 193 repeat codes 3 and 4, keeping their own Number.
                case 192:
                    this.number = 192;
                    this.description = "Downward Long-Wave Rad. Flux";
                    this.unit = "W m-2";
                    this.name = "DLWRF";
                    break;
                case 193:
                    this.number = 193;
                    this.description = "Upward Long-Wave Rad. Flux";
                    this.unit = "W m-2";
                    this.name = "ULWRF";
                    break;
                case 194:
                    this.number = 194;
                    this.description = "Long-Wave Radiative Heating Rate";
                    this.unit = "K s-1";
                    this.name = "LWHR";
                    break;
                // Codes 195 and 196 are clear-sky fluxes. The flat table has CSULF and CSDLF at
                // Parameter(162) and Parameter(163) with "W/m2".
                case 195:
                    this.number = 195;
                    this.description = "Clear Sky Upward Long Wave Flux";
                    this.unit = "W m-2";
                    this.name = "CSULF";
                    break;
                case 196:
                    this.number = 196;
                    this.description = "Clear Sky Downward Long Wave Flux";
                    this.unit = "W m-2";
                    this.name = "CSDLF";
                    break;
                // The cloud forcing flux also appears at Parameter(165) in the flat table, under
                // the same name.
                case 197:
                    this.number = 197;
                    this.description = "Cloud Forcing Net Long Wave Flux";
                    this.unit = "W m-2";
                    this.name = "CFNLF";
                    break;
            }
        }

        /// <summary>
        /// Covers discipline 0, category 4, with codes 0 to 12, 50 and 51, and 192 to 205. Codes 13
        /// to 49 and 52 to 191 leave 0 and null.
        /// </summary>
        private void setShortWaveRadiation(int number)
        {
            // The switch has three blocks: 0 to 12, 50 and 51, and 192 to 205. A caller cannot
            // tell which block matched except from Number.
            switch (number)
            {
                // As in the long-wave table, codes 0 to 2 end their descriptions with '*'.
                case 0:
                    this.number = 0;
                    this.description = "Net Short-Wave Radiation Flux (Surface)*";
                    this.unit = "W m-2";
                    this.name = "NSWRS";
                    break;
                case 1:
                    this.number = 1;
                    this.description = "Net Short-Wave Radiation Flux (Top of Atmosphere)*";
                    this.unit = "W m-2";
                    this.name = "NSWRT";
                    break;
                case 2:
                    this.number = 2;
                    this.description = "Short-Wave Radiation Flux*";
                    this.unit = "W m-2";
                    this.name = "SWAVR";
                    break;
                case 3:
                    this.number = 3;
                    this.description = "Global Radiation Flux";
                    this.unit = "W m-2";
                    this.name = "GRAD";
                    break;
                // The brightness temperature is in "K" although it sits among fluxes. Code that
                // picks a unit per category would mislabel it.
                case 4:
                    this.number = 4;
                    this.description = "Brightness Temperature";
                    this.unit = "K";
                    this.name = "BRTMP";
                    break;
                case 5:
                    this.number = 5;
                    this.description = "Radiance (with respect to wave number)";
                    this.unit = "W m-1sr-1";
                    this.name = "LWRAD";
                    break;
                case 6:
                    this.number = 6;
                    this.description = "Radiance (with respect to wavelength)";
                    this.unit = "W m-3sr-1";
                    this.name = "SWRAD";
                    break;
                case 7:
                    this.number = 7;
                    this.description = "Downward Short-Wave Radiation Flux";
                    this.unit = "W m-2";
                    this.name = "DSWRF";
                    break;
                case 8:
                    this.number = 8;
                    this.description = "Upward Short-Wave Radiation Flux";
                    this.unit = "W m-2";
                    this.name = "USWRF";
                    break;
                case 9:
                    this.number = 9;
                    this.description = "Net Short Wave Radiation Flux";
                    this.unit = "W m-2";
                    this.name = "NSWRF";
                    break;
                // Photosynthetically active radiation is a flux in "W m-2", like its neighbours.
                case 10:
                    this.number = 10;
                    this.description = "Photosynthetically Active Radiation";
                    this.unit = "W m-2";
                    this.name = "PHOTAR";
                    break;
                case 11:
                    this.number = 11;
                    this.description = "Net Short-Wave Radiation Flux, Clear Sky";
                    this.unit = "W m-2";
                    this.name = "NSWRFCS";
                    break;
                case 12:
                    this.number = 12;
                    this.description = "Downward UV Radiation";
                    this.unit = "W m-2";
                    this.name = "DWUVR";
                    break;
                // The block jumps from 12 to 50.
                case 50:
                    // The clear-sky UV index is "Numeric". Its description ends with "**", kept as
                    // stored.
                    this.number = 50;
                    this.description = "UV Index (Under Clear Sky)**";
                    this.unit = "Numeric";
                    this.name = "UVIUCS";
                    break;
                case 51:
                    this.number = 51;
                    this.description = "UV Index**";
                    this.unit = "W m-2";
                    this.name = "UVI";
                    break;
                // Codes 192 and 193 repeat codes 7 and 8, keeping their own Number.
                case 192:
                    this.number = 192;
                    this.description = "Downward Short-Wave Radiation Flux";
                    this.unit = "W m-2";
                    this.name = "DSWRF";
                    break;
                case 193:
                    this.number = 193;
                    this.description = "Upward Short-Wave Radiation Flux";
                    this.unit = "W m-2";
                    this.name = "USWRF";
                    break;
                // Codes 194 and 195 are UV-B fluxes, total and clear-sky, both in "W m-2".
                case 194:
                    this.number = 194;
                    this.description = "UV-B Downward Solar Flux";
                    this.unit = "W m-2";
                    this.name = "DUVB";
                    break;
                case 195:
                    this.number = 195;
                    this.description = "Clear sky UV-B Downward Solar Flux";
                    this.unit = "W m-2";
                    this.name = "CDUVB";
                    break;
                case 196:
                    this.number = 196;
                    this.description = "Clear Sky Downward Solar Flux";
                    this.unit = "W m-2";
                    this.name = "CSDSF";
                    break;
                // Code 197 is a heating rate in "K s-1" among fluxes. It is the short-wave partner
                // of LWHR in setLongWaveRadiation.
                case 197:
                    this.number = 197;
                    this.description = "Solar Radiative Heating Rate";
                    this.unit = "K s-1";
                    this.name = "SWHR";
                    break;
                case 198:
                    this.number = 198;
                    this.description = "Clear Sky Upward Solar Flux";
                    this.unit = "W m-2";
                    this.name = "CSUSF";
                    break;
                case 199:
                    this.number = 199;
                    this.description = "Cloud Forcing Net Solar Flux";
                    this.unit = "W m-2";
                    this.name = "CFNSF";
                    break;
                // Codes 200 to 203 split the downward solar flux by band, visible or near IR, and
                // by path, beam or diffuse, all in "W m-2".
                case 200:
                    this.number = 200;
                    this.description = "Visible Beam Downward Solar Flux";
                    this.unit = "W m-2";
                    this.name = "VBDSF";
                    break;
                case 201:
                    this.number = 201;
                    this.description = "Visible Diffuse Downward Solar Flux";
                    this.unit = "W m-2";
                    this.name = "VDDSF";
                    break;
                case 202:
                    this.number = 202;
                    this.description = "Near IR Beam Downward Solar Flux";
                    this.unit = "W m-2";
                    this.name = "NBDSF";
                    break;
                case 203:
                    this.number = 203;
                    this.description = "Near IR Diffuse Downward Solar Flux";
                    this.unit = "W m-2";
                    this.name = "NDDSF";
                    break;
                // Codes 204 and 205 are total radiation fluxes. They match the flat table's DTRF
                // and UTRF at Parameter(232) and Parameter(233).
                case 204:
                    this.number = 204;
                    this.description = "Downward Total Radiation Flux";
                    this.unit = "W m-2";
                    this.name = "DTRF";
                    break;
                case 205:
                    this.number = 205;
                    this.description = "Upward Total Radiation Flux";
                    this.unit = "W m-2";
                    this.name = "UTRF";
                    break;
            }
        }

        /// <summary>
        /// Covers discipline 0, category 3, with codes 0 to 25 and 192 to 212.
        /// </summary>
        private void setMass(int number)
        {
            // Codes 193 to 197 duplicate codes 15 to 19, so code c minus 178 gives the twin; for
            // example, 196 maps to 18, HPBL. Code 192 has no such twin.
            switch (number)
            {
                // Pressure is in "Pa". The flat table's Parameter(1) gives the same name and unit.
                case 0:
                    this.number = 0;
                    this.description = "Pressure";
                    this.unit = "Pa";
                    this.name = "PRES";
                    break;
                // PRMSL is in "Pa". Hectopascals are pascals divided by 100, so 101325 reads as
                // 1013.25.
                case 1:
                    this.number = 1;
                    this.description = "Pressure Reduced to MSL";
                    this.unit = "Pa";
                    this.name = "PRMSL";
                    break;
                // The tendency is in "Pa s-1". Multiplying by 10800 gives the change over three
                // hours, so -0.01 becomes -108 Pa.
                case 2:
                    this.number = 2;
                    this.description = "Pressure Tendency";
                    this.unit = "Pa s-1";
                    this.name = "PTEND";
                    break;
                case 3:
                    this.number = 3;
                    this.description = "ICAO Standard Atmosphere Reference Height";
                    this.unit = "m";
                    this.name = "ICAHT";
                    break;
                // Geopotential is in "m2 s-2". Dividing by standard gravity, 9.80665, gives
                // geopotential height in metres, so 9806.65 gives 1000.
                case 4:
                    this.number = 4;
                    this.description = "Geopotential";
                    this.unit = "m2 s-2";
                    this.name = "GP";
                    break;
                // Geopotential height uses "gpm", while geometric height at code 6 uses "m".
                case 5:
                    this.number = 5;
                    this.description = "Geopotential Height";
                    this.unit = "gpm";
                    this.name = "HGT";
                    break;
                case 6:
                    this.number = 6;
                    this.description = "Geometric Height";
                    this.unit = "m";
                    this.name = "DIST";
                    break;
                case 7:
                    this.number = 7;
                    this.description = "Standard Deviation of Height";
                    this.unit = "m";
                    this.name = "HSTDV";
                    break;
                // The anomalies at codes 8 and 9 keep the units of their base fields, "Pa" and
                // "gpm".
                case 8:
                    this.number = 8;
                    this.description = "Pressure Anomaly";
                    this.unit = "Pa";
                    this.name = "PRESA";
                    break;
                case 9:
                    this.number = 9;
                    this.description = "Geopotential Height Anomaly";
                    this.unit = "gpm";
                    this.name = "GPA";
                    break;
                // Density is in "kg m-3" here and in "kg/m3" at flat Parameter(89), under the same
                // name DEN.
                case 10:
                    this.number = 10;
                    this.description = "Density";
                    this.unit = "kg m-3";
                    this.name = "DEN";
                    break;
                // The altimeter setting is in "Pa". At about 3386.4 Pa per inch of mercury, 101325
                // Pa is 29.92 inches.
                case 11:
                    this.number = 11;
                    this.description = "Altimeter Setting";
                    this.unit = "Pa";
                    this.name = "ALTS";
                    break;
                case 12:
                    this.number = 12;
                    this.description = "Thickness";
                    this.unit = "m";
                    this.name = "THICK";
                    break;
                // Pressure altitude and density altitude, codes 13 and 14, are both heights in
                // metres, named PRESALT and DENALT.
                case 13:
                    this.number = 13;
                    this.description = "Pressure Altitude";
                    this.unit = "m";
                    this.name = "PRESALT";
                    break;
                case 14:
                    this.number = 14;
                    this.description = "Density Altitude";
                    this.unit = "m";
                    this.name = "DENALT";
                    break;
                case 15:
                    this.number = 15;
                    this.description = "5-Wave Geopotential Height";
                    this.unit = "gpm";
                    this.name = "5WAVH";
                    break;
                case 16:
                    this.number = 16;
                    this.description = "Zonal Flux of Gravity Wave Stress";
                    this.unit = "N m-2";
                    this.name = "U-GWD";
                    break;
                // The names at codes 16 and 17 contain a hyphen, U-GWD and V-GWD. The flat table
                // uses UGWD and VGWD at Parameter(147) and Parameter(148), so an exact name match
                // between the two tables fails.
                case 17:
                    this.number = 17;
                    this.description = "Meridional Flux of Gravity Wave Stress";
                    this.unit = "N m-2";
                    this.name = "V-GWD";
                    break;
                case 18:
                    this.number = 18;
                    this.description = "Planetary Boundary Layer Height";
                    this.unit = "m";
                    this.name = "HPBL";
                    break;
                case 19:
                    this.number = 19;
                    this.description = "5-Wave Geopotential Height Anomaly";
                    this.unit = "gpm";
                    this.name = "5WAVA";
                    break;
                case 20:
                    this.number = 20;
                    this.description = "Standard Deviation of Sub-Grid Scale Orography";
                    this.unit = "m";
                    this.name = "SDSGSO";
                    break;
                // The angle of orography is in "rad". Multiply by 180 divided by pi, about 57.3,
                // to get degrees, so 0.5 rad is about 28.6 degrees.
                case 21:
                    this.number = 21;
                    this.description = "Angle of Sub-Grid Scale Orography";
                    this.unit = "rad";
                    this.name = "AOSGSO";
                    break;
                case 22:
                    this.number = 22;
                    this.description = "Slope of Sub-Grid Scale Orography";
                    this.unit = "Numeric";
                    this.name = "SSGSO";
                    break;
                case 23:
                    this.number = 23;
                    this.description = "Gravity Wave Dissipation";
                    this.unit = "W m-2";
                    this.name = "GWD";
                    break;
                case 24:
                    this.number = 24;
                    this.description = "Anisotropy of Sub-Grid Scale Orography";
                    this.unit = "Numeric";
                    this.name = "ASGSO";
                    break;
                // The natural log of pressure in pascals is "Numeric". e raised to 11.526 is about
                // 101325.
                case 25:
                    this.number = 25;
                    this.description = "Natural Logarithm of Pressure in Pa";
                    this.unit = "Numeric";
                    this.name = "NLPRES";
                    break;
                // From 193 to 197, this block repeats the names of codes 15 to 19; for example,
                // 5WAVH appears at both 15 and 193.
                case 192:
                    this.number = 192;
                    this.description = "MSLP (Eta model reduction)";
                    this.unit = "Pa";
                    this.name = "MSLET";
                    break;
                case 193:
                    this.number = 193;
                    this.description = "5-Wave Geopotential Height";
                    this.unit = "gpm";
                    this.name = "5WAVH";
                    break;
                case 194:
                    this.number = 194;
                    this.description = "Zonal Flux of Gravity Wave Stress";
                    this.unit = "N m-2";
                    this.name = "U-GWD";
                    break;
                case 195:
                    this.number = 195;
                    this.description = "Meridional Flux of Gravity Wave Stress";
                    this.unit = "N m-2";
                    this.name = "V-GWD";
                    break;
                case 196:
                    this.number = 196;
                    this.description = "Planetary Boundary Layer Height";
                    this.unit = "m";
                    this.name = "HPBL";
                    break;
                case 197:
                    this.number = 197;
                    this.description = "5-Wave Geopotential Height Anomaly";
                    this.unit = "gpm";
                    this.name = "5WAVA";
                    break;
                // This is another sea-level pressure reduction in "Pa", next to MSLET at code 192.
                // The flat table holds MSLMA at Parameter(129).
                case 198:
                    this.number = 198;
                    this.description = "MSLP (MAPS System Reduction)";
                    this.unit = "Pa";
                    this.name = "MSLMA";
                    break;
                case 199:
                    this.number = 199;
                    this.description = "3-hr pressure tendency (Std. Atmos. Reduction)";
                    this.unit = "Pa s-1";
                    this.name = "TSLSA";
                    break;
                case 200:
                    this.number = 200;
                    this.description = "Pressure of level from which parcel was lifted";
                    this.unit = "Pa";
                    this.name = "PLPL";
                    break;
                // Gradients of log pressure are in "m-1" because the logarithm has no unit. The
                // flat table's Parameter(181) writes "1/m".
                case 201:
                    this.number = 201;
                    this.description = "X-gradient of Log Pressure";
                    this.unit = "m-1";
                    this.name = "LPSX";
                    break;
                case 202:
                    this.number = 202;
                    this.description = "Y-gradient of Log Pressure";
                    this.unit = "m-1";
                    this.name = "LPSY";
                    break;
                // Height gradients here use "m-1". The flat table writes "m/m" at Parameter(183)
                // for the same name.
                case 203:
                    this.number = 203;
                    this.description = "X-gradient of Height";
                    this.unit = "m-1";
                    this.name = "HGTX";
                    break;
                case 204:
                    this.number = 204;
                    this.description = "Y-gradient of Height";
                    this.unit = "m-1";
                    this.name = "HGTY";
                    break;
                // Layer thickness is in metres, alongside THICK at code 12. Both names exist in
                // this switch.
                case 205:
                    this.number = 205;
                    this.description = "Layer Thickness";
                    this.unit = "m";
                    this.name = "LAYTH";
                    break;
                // Unit "ln (kPa)" means the value is a natural logarithm. The pressure in kPa is e
                // raised to the value, so 4.6151 gives about 101.
                case 206:
                    this.number = 206;
                    this.description = "Natural Log of Surface Pressure";
                    this.unit = "ln (kPa)";
                    this.name = "NLGSP";
                    break;
                // Codes 207 to 209 are convective mass fluxes in "kg m-2s-1", written without a
                // space before s-1.
                case 207:
                    this.number = 207;
                    this.description = "Convective updraft mass flux";
                    this.unit = "kg m-2s-1";
                    this.name = "CNVUMF";
                    break;
                case 208:
                    this.number = 208;
                    this.description = "Convective downdraft mass flux";
                    this.unit = "kg m-2s-1";
                    this.name = "CNVDMF";
                    break;
                case 209:
                    this.number = 209;
                    this.description = "Convective detrainment mass flux";
                    this.unit = "kg m-2s-1";
                    this.name = "CNVDEMF";
                    break;
                // Code 210 stores an empty unit string.
                case 210:
                    this.number = 210;
                    this.description = "Mass Point Model Surface";
                    this.unit = "";
                    this.name = "LMH";
                    break;
                // Codes 211 and 212 are nearest-grid-point variants of HGT and PRES, with the same
                // units "gpm" and "Pa".
                case 211:
                    this.number = 211;
                    this.description = "Geopotential Height (nearest grid point)";
                    this.unit = "gpm";
                    this.name = "HGTN";
                    break;
                case 212:
                    this.number = 212;
                    this.description = "Pressure (nearest grid point)";
                    this.unit = "Pa";
                    this.name = "PRESN";
                    break;
            }
        }

        /// <summary>
        /// Covers discipline 0, category 2, with codes 0 to 33 and 192 to 224. Codes 34 to 191 and
        /// codes above 224 leave 0 and null.
        /// </summary>
        private void setMomentum(int number)
        {
            // There are two blocks, 0 to 33 and 192 to 224. The upper block begins with six
            // repeats of codes 25 to 30 and then continues with entries that have no lower twin.
            switch (number)
            {
                // Wind direction is the bearing the wind blows from, in "degree true". A value of
                // 270 is a wind from the west.
                case 0:
                    this.number = 0;
                    this.description = "Wind Direction (from which blowing)";
                    this.unit = "degree true";
                    this.name = "WDIR";
                    break;
                // Wind speed is in "m s-1". Multiplying by about 1.944 gives knots, so 10 m s-1 is
                // about 19.4 knots.
                case 1:
                    this.number = 1;
                    this.description = "Wind Speed";
                    this.unit = "m s-1";
                    this.name = "WIND";
                    break;
                // Codes 2 and 3 are the U and V wind pair. Speed is the square root of the sum of
                // their squares, so 6 and 8 give 10 m s-1, the kind of value code 1 names
                // directly.
                case 2:
                    this.number = 2;
                    this.description = "U-Component of Wind";
                    this.unit = "m s-1";
                    this.name = "UGRD";
                    break;
                case 3:
                    this.number = 3;
                    this.description = "V-Component of Wind";
                    this.unit = "m s-1";
                    this.name = "VGRD";
                    break;
                // Stream function and velocity potential share "m2 s-1". The Montgomery stream
                // function at code 6 uses "m2 s-2" instead.
                case 4:
                    this.number = 4;
                    this.description = "Stream Function";
                    this.unit = "m2 s-1";
                    this.name = "STRM";
                    break;
                case 5:
                    this.number = 5;
                    this.description = "Velocity Potential";
                    this.unit = "m2 s-1";
                    this.name = "VPOT";
                    break;
                case 6:
                    this.number = 6;
                    this.description = "Montgomery Stream Function";
                    this.unit = "m2 s-2";
                    this.name = "MNTSF";
                    break;
                case 7:
                    this.number = 7;
                    this.description = "Sigma Coordinate Vertical Velocity";
                    this.unit = "s-1";
                    this.name = "SGCVV";
                    break;
                // Vertical velocity in pressure coordinates is in "Pa s-1", and negative values
                // mean rising air because pressure falls with height. Code 9 gives the geometric
                // form in "m s-1".
                case 8:
                    this.number = 8;
                    this.description = "Vertical Velocity (Pressure)";
                    this.unit = "Pa s-1";
                    this.name = "VVEL";
                    break;
                case 9:
                    this.number = 9;
                    this.description = "Vertical Velocity (Geometric)";
                    this.unit = "m s-1";
                    this.name = "DZDT";
                    break;
                // Vorticity and divergence at codes 10 to 13 are all in "s-1". Absolute vorticity
                // is relative vorticity plus the Coriolis parameter, about 1e-4 s-1 in
                // mid-latitudes.
                case 10:
                    this.number = 10;
                    this.description = "Absolute Vorticity";
                    this.unit = "s-1";
                    this.name = "ABSV";
                    break;
                case 11:
                    this.number = 11;
                    this.description = "Absolute Divergence";
                    this.unit = "s-1";
                    this.name = "ABSD";
                    break;
                case 12:
                    this.number = 12;
                    this.description = "Relative Vorticity";
                    this.unit = "s-1";
                    this.name = "RELV";
                    break;
                case 13:
                    this.number = 13;
                    this.description = "Relative Divergence";
                    this.unit = "s-1";
                    this.name = "RELD";
                    break;
                // One potential vorticity unit is 1e-6 of "K m2 kg-1s-1", so a stored 2e-6 reads
                // as 2 PVU.
                case 14:
                    this.number = 14;
                    this.description = "Potential Vorticity";
                    this.unit = "K m2 kg-1s-1";
                    this.name = "PVORT";
                    break;
                case 15:
                    this.number = 15;
                    this.description = "Vertical U-Component Shear";
                    this.unit = "s-1";
                    this.name = "VUCSH";
                    break;
                case 16:
                    this.number = 16;
                    this.description = "Vertical V-Component Shear";
                    this.unit = "s-1";
                    this.name = "VVCSH";
                    break;
                // The momentum fluxes at codes 17 and 18 are stresses in "N m-2".
                case 17:
                    this.number = 17;
                    this.description = "Momentum Flux, U-Component";
                    this.unit = "N m-2";
                    this.name = "UFLX";
                    break;
                case 18:
                    this.number = 18;
                    this.description = "Momentum Flux, V-Component";
                    this.unit = "N m-2";
                    this.name = "VFLX";
                    break;
                // Wind mixing energy is stored in plain "J", with no per-area or per-mass part.
                case 19:
                    this.number = 19;
                    this.description = "Wind Mixing Energy";
                    this.unit = "J";
                    this.name = "WMIXE";
                    break;
                case 20:
                    this.number = 20;
                    this.description = "Boundary Layer Dissipation";
                    this.unit = "W m-2";
                    this.name = "BLYDP";
                    break;
                case 21:
                    this.number = 21;
                    this.description = "Maximum Wind Speed";
                    this.unit = "m s-1";
                    this.name = "MAXGUST";
                    break;
                // Code 22 is the gust speed; its U and V components are codes 23 and 24.
                case 22:
                    this.number = 22;
                    this.description = "Wind Speed (Gust)";
                    this.unit = "m s-1";
                    this.name = "GUST";
                    break;
                case 23:
                    this.number = 23;
                    this.description = "U-Component of Wind (Gust)";
                    this.unit = "m s-1";
                    this.name = "UGUST";
                    break;
                case 24:
                    this.number = 24;
                    this.description = "V-Component of Wind (Gust)";
                    this.unit = "m s-1";
                    this.name = "VGUST";
                    break;
                // Vertical speed shear is in "s-1". A speed change of 10 m s-1 over 1000 m is 0.01
                // s-1.
                case 25:
                    this.number = 25;
                    this.description = "Vertical Speed Shear";
                    this.unit = "s-1";
                    this.name = "VWSH";
                    break;
                case 26:
                    this.number = 26;
                    this.description = "Horizontal Momentum Flux";
                    this.unit = "N m-2";
                    this.name = "MFLX";
                    break;
                // The storm motion U and V at codes 27 and 28 combine into a speed like the wind
                // pair does: 3 and 4 give 5 m s-1.
                case 27:
                    this.number = 27;
                    this.description = "U-Component Storm Motion";
                    this.unit = "m s-1";
                    this.name = "USTM";
                    break;
                case 28:
                    this.number = 28;
                    this.description = "V-Component Storm Motion";
                    this.unit = "m s-1";
                    this.name = "VSTM";
                    break;
                case 29:
                    this.number = 29;
                    this.description = "Drag Coefficient";
                    this.unit = "Numeric";
                    this.name = "CD";
                    break;
                case 30:
                    this.number = 30;
                    this.description = "Frictional Velocity";
                    this.unit = "m s-1";
                    this.name = "FRICV";
                    break;
                // The description ends with a space, kept as stored.
                case 31:
                    this.number = 31;
                    this.description = "Turbulent Diffusion Coefficient for Momentum ";
                    this.unit = "m2 s-1";
                    this.name = "TDCMOM";
                    break;
                case 32:
                    this.number = 32;
                    this.description = "Eta Coordinate Vertical Velocity";
                    this.unit = "s-1";
                    this.name = "ETACVV";
                    break;
                // Wind fetch is a distance in metres, so 100 km is stored as 100000.
                case 33:
                    this.number = 33;
                    this.description = "Wind Fetch";
                    this.unit = "m";
                    this.name = "WINDF";
                    break;
                // Codes 192 to 197 repeat the names of codes 25 to 30, keeping their own Number.
                // Code 196 stores "non-dim" where code 29 stores "Numeric".
                case 192:
                    this.number = 192;
                    this.description = "Vertical Speed Shear";
                    this.unit = "s-1";
                    this.name = "VWSH";
                    break;
                case 193:
                    this.number = 193;
                    this.description = "Horizontal Momentum Flux";
                    this.unit = "N m-2";
                    this.name = "MFLX";
                    break;
                case 194:
                    this.number = 194;
                    this.description = "U-Component Storm Motion";
                    this.unit = "m s-1";
                    this.name = "USTM";
                    break;
                case 195:
                    this.number = 195;
                    this.description = "V-Component Storm Motion";
                    this.unit = "m s-1";
                    this.name = "VSTM";
                    break;
                case 196:
                    this.number = 196;
                    this.description = "Drag Coefficient";
                    this.unit = "non-dim";
                    this.name = "CD";
                    break;
                case 197:
                    this.number = 197;
                    this.description = "Frictional Velocity";
                    this.unit = "m s-1";
                    this.name = "FRICV";
                    break;
                // Codes 198 to 203 give positions in "deg".
                case 198:
                    this.number = 198;
                    this.description = "Latitude of U Wind Component of Velocity";
                    this.unit = "deg";
                    this.name = "LAUV";
                    break;
                case 199:
                    this.number = 199;
                    this.description = "Longitude of U Wind Component of Velocity";
                    this.unit = "deg";
                    this.name = "LOUV";
                    break;
                case 200:
                    this.number = 200;
                    this.description = "Latitude of V Wind Component of Velocity";
                    this.unit = "deg";
                    this.name = "LAVV";
                    break;
                case 201:
                    this.number = 201;
                    this.description = "Longitude of V Wind Component of Velocity";
                    this.unit = "deg";
                    this.name = "LOVV";
                    break;
                case 202:
                    this.number = 202;
                    this.description = "Latitude of Presure Point";
                    this.unit = "deg";
                    this.name = "LAPP";
                    break;
                case 203:
                    this.number = 203;
                    this.description = "Longitude of Presure Point";
                    this.unit = "deg";
                    this.name = "LOPP";
                    break;
                // Eddy diffusivity is in "m2 s-1", the same unit as TDCMOM at code 31.
                case 204:
                    this.number = 204;
                    this.description = "Vertical Eddy Diffusivity Heat exchange";
                    this.unit = "m2 s-1";
                    this.name = "VEDH";
                    break;
                case 205:
                    this.number = 205;
                    this.description = "Covariance between Meridional and Zonal";
                    this.unit = "m2 s-2";
                    this.name = "COVMZ";
                    break;
                // The covariances with temperature use "K*m s-1", the only units in this switch
                // that contain an asterisk.
                case 206:
                    this.number = 206;
                    this.description = "Covariance between Temperature and Zonal";
                    this.unit = "K*m s-1";
                    this.name = "COVTZ";
                    break;
                case 207:
                    this.number = 207;
                    this.description = "Covariance between Temperature and Meridional";
                    this.unit = "K*m s-1";
                    this.name = "COVTM";
                    break;
                // Codes 208 to 217 are accelerations in "m s-2", apart from code 215. The flat
                // table holds VDFUA and VDFVA at Parameter(247) and Parameter(248) with "m/s2".
                case 208:
                    this.number = 208;
                    this.description = "Vertical Diffusion Zonal Acceleration";
                    this.unit = "m s-2";
                    this.name = "VDFUA";
                    break;
                case 209:
                    this.number = 209;
                    this.description = "Vertical Diffusion Meridional Acceleration";
                    this.unit = "m s-2";
                    this.name = "VDFVA";
                    break;
                case 210:
                    this.number = 210;
                    this.description = "Gravity wave drag zonal acceleration";
                    this.unit = "m s-2";
                    this.name = "GWDU";
                    break;
                case 211:
                    this.number = 211;
                    this.description = "Gravity wave drag meridional acceleration";
                    this.unit = "m s-2";
                    this.name = "GWDV";
                    break;
                case 212:
                    this.number = 212;
                    this.description = "Convective zonal momentum mixing acceleration";
                    this.unit = "m s-2";
                    this.name = "CNVU";
                    break;
                case 213:
                    this.number = 213;
                    this.description = "Convective meridional momentum mixing acceleration";
                    this.unit = "m s-2";
                    this.name = "CNVV";
                    break;
                case 214:
                    this.number = 214;
                    this.description = "Tendency of vertical velocity";
                    this.unit = "m s-2";
                    this.name = "WTEND";
                    break;
                case 215:
                    this.number = 215;
                    this.description = "Omega (Dp/Dt) divide by density";
                    this.unit = "K";
                    this.name = "OMGALF";
                    break;
                case 216:
                    this.number = 216;
                    this.description = "Convective Gravity wave drag zonal acceleration";
                    this.unit = "m s-2";
                    this.name = "CNGWDU";
                    break;
                case 217:
                    this.number = 217;
                    this.description = "Convective Gravity wave drag meridional acceleration";
                    this.unit = "m s-2";
                    this.name = "CNGWDV";
                    break;
                // Code 218 stores an empty unit. The flat table gives LMV at Parameter(174) with
                // "non-dim".
                case 218:
                    this.number = 218;
                    this.description = "Velocity Point Model Surface";
                    this.unit = "";
                    this.name = "LMV";
                    break;
                // Code 219 uses the unit "1/s/m", written with slashes unlike the rest of this
                // table.
                case 219:
                    this.number = 219;
                    this.description = "Potential Vorticity (Mass-Weighted)";
                    this.unit = "1/s/m";
                    this.name = "PVMWW";
                    break;
                // The descriptions at codes 220 and 221 end with a space, kept as stored.
                case 220:
                    this.number = 220;
                    this.description = "Hourly Maximum of Upward Vertical Velocity ";
                    this.unit = "m s-1";
                    this.name = "MAXUVV";
                    break;
                case 221:
                    this.number = 221;
                    this.description = "Hourly Maximum of Downward Vertical Velocity ";
                    this.unit = "m s-1";
                    this.name = "MAXDVV";
                    break;
                // Codes 222 and 223 are the U and V components of the hourly maximum 10 m wind.
                // Components 9 and 12 give a speed of 15 m s-1.
                case 222:
                    this.number = 222;
                    this.description = "U Component of Hourly Maximum 10m Wind Speed";
                    this.unit = "m s-1";
                    this.name = "MAXUW";
                    break;
                case 223:
                    this.number = 223;
                    this.description = "V Component of Hourly Maximum 10m Wind Speed";
                    this.unit = "m s-1";
                    this.name = "MAXVW";
                    break;
                // The ventilation rate in "m2 s-1" is a mixing height times a wind speed, so 1000
                // m at 5 m s-1 gives 5000.
                case 224:
                    this.number = 224;
                    this.description = "Ventilation Rate";
                    this.unit = "m2 s-1";
                    this.name = "VRATE";
                    break;


            }
        }

        /// <summary>
        /// Covers discipline 0, category 1, with codes 0 to 62, 64 to 86, 90 to 92, 192 to 227, and
        /// 241 and 242. Code 63, codes 87 to 89, and the other gaps leave 0 and null.
        /// </summary>
        private void setMoisture(int number)
        {
            // The switch has five blocks. A miss anywhere leaves the fields as they were, so
            // Parameter(63, 1, 0) and Parameter(300, 1, 0) end in the same state.
            switch (number)
            {
                case 0:
                    this.number = 0;
                    this.description = "Specific Humidity";
                    this.unit = "kg kg-1";
                    this.name = "SPFH";
                    break;
                // Worked example: Parameter(1, 1, 0) gives RH in "%".
                case 1:
                    this.number = 1;
                    this.description = "Relative Humidity";
                    this.unit = "%";
                    this.name = "RH";
                    break;
                // The mixing ratio is in "kg kg-1". Multiply by 1000 for grams per kilogram, so
                // 0.008 is 8 g/kg.
                case 2:
                    this.number = 2;
                    this.description = "Humidity Mixing Ratio";
                    this.unit = "kg kg-1";
                    this.name = "MIXR";
                    break;
                // Precipitable water is in "kg m-2". The flat table's Parameter(54) has PWAT with
                // "kg/m2".
                case 3:
                    this.number = 3;
                    this.description = "Precipitable Water";
                    this.unit = "kg m-2";
                    this.name = "PWAT";
                    break;
                // Vapour pressure and saturation deficit, codes 4 and 5, are both in "Pa". 1000 Pa
                // is 10 hPa.
                case 4:
                    this.number = 4;
                    this.description = "Vapour Pressure";
                    this.unit = "Pa";
                    this.name = "VAPP";
                    break;
                case 5:
                    this.number = 5;
                    this.description = "Saturation Deficit";
                    this.unit = "Pa";
                    this.name = "SATD";
                    break;
                case 6:
                    this.number = 6;
                    this.description = "Evaporation";
                    this.unit = "kg m-2";
                    this.name = "EVP";
                    break;
                // Rates in "kg m-2 s-1" equal millimetres of water per second, since one kilogram
                // of water spread over one square metre is one millimetre deep. A rate of 0.001 is
                // therefore 3.6 mm per hour.
                case 7:
                    this.number = 7;
                    this.description = "Precipitation Rate";
                    this.unit = "kg m-2 s-1";
                    this.name = "PRATE";
                    break;
                // Accumulations in "kg m-2" read directly as millimetres of water, so 12.5 means
                // 12.5 mm.
                case 8:
                    this.number = 8;
                    this.description = "Total Precipitation";
                    this.unit = "kg m-2";
                    this.name = "APCP";
                    break;
                case 9:
                    this.number = 9;
                    this.description = "Large-Scale Precipitation (non-convective)";
                    this.unit = "kg m-2";
                    this.name = "NCPCP";
                    break;
                case 10:
                    this.number = 10;
                    this.description = "Convective Precipitation";
                    this.unit = "kg m-2";
                    this.name = "ACPCP";
                    break;
                // Snow depth is in metres, so 0.25 is 25 cm. The water equivalent at code 13 is in
                // "kg m-2" instead.
                case 11:
                    this.number = 11;
                    this.description = "Snow Depth";
                    this.unit = "m";
                    this.name = "SNOD";
                    break;
                case 12:
                    this.number = 12;
                    this.description = "Snowfall Rate Water Equivalent";
                    this.unit = "kg m-2 s-1";
                    this.name = "SRWEQ";
                    break;
                case 13:
                    this.number = 13;
                    this.description = "Water Equivalent of Accumulated Snow Depth";
                    this.unit = "kg m-2";
                    this.name = "WEASD";
                    break;
                case 14:
                    this.number = 14;
                    this.description = "Convective Snow";
                    this.unit = "kg m-2";
                    this.name = "SNOC";
                    break;
                case 15:
                    this.number = 15;
                    this.description = "Large-Scale Snow";
                    this.unit = "kg m-2";
                    this.name = "SNOL";
                    break;
                case 16:
                    this.number = 16;
                    this.description = "Snow Melt";
                    this.unit = "kg m-2";
                    this.name = "SNOM";
                    break;
                // Snow age is in "day", the only entry with that unit in this switch.
                case 17:
                    this.number = 17;
                    this.description = "Snow Age";
                    this.unit = "day";
                    this.name = "SNOAG";
                    break;
                // Absolute humidity is in "kg m-3", so 0.01 is 10 grams per cubic metre.
                case 18:
                    this.number = 18;
                    this.description = "Absolute Humidity";
                    this.unit = "kg m-3";
                    this.name = "ABSH";
                    break;
                // Precipitation type stores a table reference as its unit, so its values are
                // category codes.
                case 19:
                    this.number = 19;
                    this.description = "Precipitation Type";
                    this.unit = "See Table 4.201";
                    this.name = "PTYPE";
                    break;
                case 20:
                    this.number = 20;
                    this.description = "Integrated Liquid Water";
                    this.unit = "kg m-2";
                    this.name = "ILIQW";
                    break;
                // The name TCOND is shared with setCloud codes 17 and 195, so one name spans two
                // categories.
                case 21:
                    this.number = 21;
                    this.description = "Condensate";
                    this.unit = "kg kg-1";
                    this.name = "TCOND";
                    break;
                case 22:
                    this.number = 22;
                    this.description = "Cloud Mixing Ratio";
                    this.unit = "kg kg-1";
                    this.name = "CLWMR";
                    break;
                case 23:
                    this.number = 23;
                    this.description = "Ice Water Mixing Ratio";
                    this.unit = "kg kg-1";
                    this.name = "ICMR";
                    break;
                case 24:
                    this.number = 24;
                    this.description = "Rain Mixing Ratio";
                    this.unit = "kg kg-1";
                    this.name = "RWMR";
                    break;
                case 25:
                    this.number = 25;
                    this.description = "Snow Mixing Ratio";
                    this.unit = "kg kg-1";
                    this.name = "SNMR";
                    break;
                // Code 26, convergence, and code 38, divergence, both use the name MCONV. Check
                // Number or Description to tell them apart.
                case 26:
                    this.number = 26;
                    this.description = "Horizontal Moisture Convergence";
                    this.unit = "kg kg-1 s-1";
                    this.name = "MCONV";
                    break;
                case 27:
                    this.number = 27;
                    this.description = "Maximum Relative Humidity";
                    this.unit = "%";
                    this.name = "MAXRH";
                    break;
                case 28:
                    this.number = 28;
                    this.description = "Maximum Absolute Humidity";
                    this.unit = "kg m-3";
                    this.name = "MAXAH";
                    break;
                // Total snowfall at code 29 is a depth in metres, while the snow amounts at codes
                // 14 and 15 are water masses in "kg m-2".
                case 29:
                    this.number = 29;
                    this.description = "Total Snowfall";
                    this.unit = "m";
                    this.name = "ASNOW";
                    break;
                case 30:
                    this.number = 30;
                    this.description = "Precipitable Water Category";
                    this.unit = "See Table 4.202";
                    this.name = "PWCAT";
                    break;
                // Hail is stored in metres rather than the "kg m-2" of the precipitation amounts
                // around it.
                case 31:
                    this.number = 31;
                    this.description = "Hail";
                    this.unit = "m";
                    this.name = "HAIL";
                    break;
                case 32:
                    this.number = 32;
                    this.description = "Graupel";
                    this.unit = "kg kg-1";
                    this.name = "GRLE";
                    break;
                // Codes 33 to 36 are yes-or-no categories with unit "Code table 4.222". The same
                // names return at codes 192 to 195.
                case 33:
                    this.number = 33;
                    this.description = "Categorical Rain";
                    this.unit = "Code table 4.222";
                    this.name = "CRAIN";
                    break;
                case 34:
                    this.number = 34;
                    this.description = "Categorical Freezing Rain";
                    this.unit = "Code table 4.222";
                    this.name = "CFRZR";
                    break;
                case 35:
                    this.number = 35;
                    this.description = "Categorical Ice Pellets";
                    this.unit = "Code table 4.222";
                    this.name = "CICEP";
                    break;
                case 36:
                    this.number = 36;
                    this.description = "Categorical Snow";
                    this.unit = "Code table 4.222";
                    this.name = "CSNOW";
                    break;
                case 37:
                    this.number = 37;
                    this.description = "Convective Precipitation Rate";
                    this.unit = "kg m-2 s-1";
                    this.name = "CPRAT";
                    break;
                case 38:
                    this.number = 38;
                    this.description = "Horizontal Moisture Divergence";
                    this.unit = "kg kg-1 s-1";
                    this.name = "MCONV";
                    break;
                // The percent of frozen precipitation is in "%". The flat table's Parameter(194)
                // has the same name.
                case 39:
                    this.number = 39;
                    this.description = "Percent frozen precipitation";
                    this.unit = "%";
                    this.name = "CPOFP";
                    break;
                case 40:
                    this.number = 40;
                    this.description = "Potential Evaporation";
                    this.unit = "kg m-2";
                    this.name = "PEVAP";
                    break;
                case 41:
                    this.number = 41;
                    this.description = "Potential Evaporation Rate";
                    this.unit = "W m-2";
                    this.name = "PEVPR";
                    break;
                case 42:
                    this.number = 42;
                    this.description = "Snow Cover";
                    this.unit = "%";
                    this.name = "SNOWC";
                    break;
                // The rain fraction uses "Proportion" here and "non-dim" at code 202, under the
                // same name.
                case 43:
                    this.number = 43;
                    this.description = "Rain Fraction of Total Cloud Water";
                    this.unit = "Proportion";
                    this.name = "FRAIN";
                    break;
                // The rime factor is "Numeric" here and "non-dim" at code 203.
                case 44:
                    this.number = 44;
                    this.description = "Rime Factor";
                    this.unit = "Numeric";
                    this.name = "RIME";
                    break;
                case 45:
                    this.number = 45;
                    this.description = "Total Column Integrated Rain";
                    this.unit = "kg m-2";
                    this.name = "TCOLR";
                    break;
                case 46:
                    this.number = 46;
                    this.description = "Total Column Integrated Snow";
                    this.unit = "kg m-2";
                    this.name = "TCOLS";
                    break;
                // The description carries "(to deprecate)" and a doubled space, kept as stored.
                case 47:
                    this.number = 47;
                    this.description = "Large Scale Water Precipitation (Non-Convective)  (to deprecate)";
                    this.unit = "kg m-2";
                    this.name = "LSWP";
                    break;
                case 48:
                    this.number = 48;
                    this.description = "Convective Water Precipitation";
                    this.unit = "kg m-2";
                    this.name = "CWP";
                    break;
                case 49:
                    this.number = 49;
                    this.description = "Total Water Precipitation";
                    this.unit = "kg m-2";
                    this.name = "TWATP";
                    break;
                case 50:
                    this.number = 50;
                    this.description = "Total Snow Precipitation";
                    this.unit = "kg m-2";
                    this.name = "TSNOWP";
                    break;
                case 51:
                    this.number = 51;
                    this.description = "Total Column Water";
                    this.unit = "kg m-2";
                    this.name = "TCWAT";
                    break;
                // The rates at codes 52 to 56 are water-equivalent rates in "kg m-2 s-1", while
                // codes 57 to 59 are snow depth rates in "m s-1".
                case 52:
                    this.number = 52;
                    this.description = "Total Precipitation Rate";
                    this.unit = "kg m-2 s-1";
                    this.name = "TPRATE";
                    break;
                case 53:
                    this.number = 53;
                    this.description = "Total Snowfall Rate Water Equivalent";
                    this.unit = "kg m-2 s-1";
                    this.name = "TSRWE";
                    break;
                case 54:
                    this.number = 54;
                    this.description = "Large Scale Precipitation Rate";
                    this.unit = "kg m-2 s-1";
                    this.name = "LSPRATE";
                    break;
                case 55:
                    this.number = 55;
                    this.description = "Convective Snowfall Rate Water Equivalent";
                    this.unit = "kg m-2 s-1";
                    this.name = "CSRWE";
                    break;
                case 56:
                    this.number = 56;
                    this.description = "Large Scale Snowfall Rate Water Equivalent";
                    this.unit = "kg m-2 s-1";
                    this.name = "LSSRWE";
                    break;
                // The snowfall rate is in "m s-1". Multiply by 3600 for metres per hour, so 1e-5
                // is 3.6 cm per hour.
                case 57:
                    this.number = 57;
                    this.description = "Total Snowfall Rate";
                    this.unit = "m s-1";
                    this.name = "TSRATE";
                    break;
                case 58:
                    this.number = 58;
                    this.description = "Convective Snowfall Rate";
                    this.unit = "m s-1";
                    this.name = "CSRATE";
                    break;
                case 59:
                    this.number = 59;
                    this.description = "Large Scale Snowfall Rate";
                    this.unit = "m s-1";
                    this.name = "LSSRATE";
                    break;
                case 60:
                    this.number = 60;
                    this.description = "Snow Depth Water Equivalent";
                    this.unit = "kg m-2";
                    this.name = "SDWE";
                    break;
                // Snow density is in "kg m-3". Dividing the water equivalent of code 60 by the
                // depth of code 11 gives it, so 50 kg m-2 over 0.25 m is 200.
                case 61:
                    this.number = 61;
                    this.description = "Snow Density";
                    this.unit = "kg m-3";
                    this.name = "SDEN";
                    break;
                case 62:
                    this.number = 62;
                    this.description = "Snow Evaporation";
                    this.unit = "kg m-2";
                    this.name = "SEVAP";
                    break;
                // Code 64 follows 62; code 63 has no case and leaves 0 and null.
                case 64:
                    this.number = 64;
                    this.description = "Total Column Integrated Water Vapour";
                    this.unit = "kg m-2";
                    this.name = "TCIWV";
                    break;
                // Codes 65 to 68 split the precipitation rate by type: rain, snow, freezing rain
                // and ice pellets.
                case 65:
                    this.number = 65;
                    this.description = "Rain Precipitation Rate";
                    this.unit = "kg m-2 s-1";
                    this.name = "RPRATE";
                    break;
                case 66:
                    this.number = 66;
                    this.description = "Snow Precipitation Rate";
                    this.unit = "kg m-2 s-1";
                    this.name = "SPRATE";
                    break;
                case 67:
                    this.number = 67;
                    this.description = "Freezing Rain Precipitation Rate";
                    this.unit = "kg m-2 s-1";
                    this.name = "FPRATE";
                    break;
                case 68:
                    this.number = 68;
                    this.description = "Ice Pellets Precipitation Rate";
                    this.unit = "kg m-2 s-1";
                    this.name = "IPRATE";
                    break;
                // TCOLW and TCOLI also come from setCloud at codes 18, 19, 196 and 197, so the
                // same names appear in two categories.
                case 69:
                    this.number = 69;
                    this.description = "Total Column Integrate Cloud Water";
                    this.unit = "kg m-2";
                    this.name = "TCOLW";
                    break;
                case 70:
                    this.number = 70;
                    this.description = "Total Column Integrate Cloud Ice";
                    this.unit = "kg m-2";
                    this.name = "TCOLI";
                    break;
                // Several descriptions from code 71 on end with a space, kept as stored. When
                // matching by description, compare trimmed text.
                case 71:
                    this.number = 71;
                    this.description = "Hail Mixing Ratio ";
                    this.unit = "kg kg-1";
                    this.name = "HAILMXR";
                    break;
                case 72:
                    this.number = 72;
                    this.description = "Total Column Integrate Hail";
                    this.unit = "kg m-2";
                    this.name = "TCOLH";
                    break;
                case 73:
                    this.number = 73;
                    this.description = "Hail Prepitation Rate ";
                    this.unit = "kg m-2 s-1";
                    this.name = "HAILPR";
                    break;
                case 74:
                    this.number = 74;
                    this.description = "Total Column Integrate Graupel";
                    this.unit = "kg m-2";
                    this.name = "TCOLG";
                    break;
                case 75:
                    this.number = 75;
                    this.description = "Graupel (Snow Pellets) Prepitation Rate";
                    this.unit = "kg m-2 s-1";
                    this.name = "GPRATE";
                    break;
                case 76:
                    this.number = 76;
                    this.description = "Convective Rain Rate ";
                    this.unit = "kg m-2 s-1";
                    this.name = "CRRATE";
                    break;
                case 77:
                    this.number = 77;
                    this.description = "Large Scale Rain Rate ";
                    this.unit = "kg m-2 s-1";
                    this.name = "LSRRATE";
                    break;
                case 78:
                    this.number = 78;
                    this.description = "Total Column Integrate Water";
                    this.unit = "kg m-2";
                    this.name = "TCOLWA";
                    break;
                case 79:
                    this.number = 79;
                    this.description = "Evaporation Rate ";
                    this.unit = "kg m-2 s-1";
                    this.name = "EVARATE";
                    break;
                case 80:
                    this.number = 80;
                    this.description = "Total Condensate ";
                    this.unit = "kg kg-1";
                    this.name = "TOTCON";
                    break;
                case 81:
                    this.number = 81;
                    this.description = "Total Column-Integrate Condensate";
                    this.unit = "kg m-2";
                    this.name = "TCICON";
                    break;
                case 82:
                    this.number = 82;
                    this.description = "Cloud Ice Mixing Ratio ";
                    this.unit = "kg kg-1";
                    this.name = "CIMIXR";
                    break;
                // Codes 83 to 86 are specific water contents in "kg kg-1".
                case 83:
                    this.number = 83;
                    this.description = "Specific Cloud Liquid Water Content";
                    this.unit = "kg kg-1";
                    this.name = "SCLLWC";
                    break;
                case 84:
                    this.number = 84;
                    this.description = "Specific Cloud Ice Water Content";
                    this.unit = "kg kg-1";
                    this.name = "SCLIWC";
                    break;
                case 85:
                    this.number = 85;
                    this.description = "Specific Rain Water Content";
                    this.unit = "kg kg-1";
                    this.name = "SRAINW";
                    break;
                case 86:
                    this.number = 86;
                    this.description = "Specific Snow Water Content";
                    this.unit = "kg kg-1";
                    this.name = "SSNOWW";
                    break;
                // Code 90 follows 86; codes 87 to 89 have no case.
                case 90:
                    this.number = 90;
                    this.description = "Total Kinematic Moisture Flux";
                    this.unit = "kg kg-1 m s-1";
                    this.name = "TKMFLX";
                    break;
                // Codes 91 and 92 are the U and V parts of the kinematic moisture flux at code 90,
                // all in "kg kg-1 m s-1".
                case 91:
                    this.number = 91;
                    this.description = "U-component (zonal) Kinematic Moisture Flux";
                    this.unit = "kg kg-1 m s-1";
                    this.name = "UKMFLX";
                    break;
                case 92:
                    this.number = 92;
                    this.description = "V-component (meridional) Kinematic Moisture Flux";
                    this.unit = "kg kg-1 m s-1";
                    this.name = "VKMFLX";
                    break;
                // Codes 192 to 197 repeat the names of codes 33 to 38, keeping their own Number.
                case 192:
                    this.number = 192;
                    this.description = "Categorical Rain";
                    this.unit = "Code table 4.222";
                    this.name = "CRAIN";
                    break;
                case 193:
                    this.number = 193;
                    this.description = "Categorical Freezing Rain";
                    this.unit = "Code table 4.222";
                    this.name = "CFRZR";
                    break;
                case 194:
                    this.number = 194;
                    this.description = "Categorical Ice Pellets";
                    this.unit = "Code table 4.222";
                    this.name = "CICEP";
                    break;
                case 195:
                    this.number = 195;
                    this.description = "Categorical Snow";
                    this.unit = "Code table 4.222";
                    this.name = "CSNOW";
                    break;
                case 196:
                    this.number = 196;
                    this.description = "Convective Precipitation Rate";
                    this.unit = "kg m-2 s-1";
                    this.name = "CPRAT";
                    break;
                case 197:
                    this.number = 197;
                    this.description = "Horizontal Moisture Divergence";
                    this.unit = "kg kg-1 s-1";
                    this.name = "MCONV";
                    break;
                // The minimum relative humidity is the partner of MAXRH at code 27, both in "%".
                case 198:
                    this.number = 198;
                    this.description = "Minimum Relative Humidity";
                    this.unit = "%";
                    this.name = "MINRH";
                    break;
                // Codes 199 to 201 repeat codes 40 to 42 by name and unit.
                case 199:
                    this.number = 199;
                    this.description = "Potential Evaporation";
                    this.unit = "kg m-2";
                    this.name = "PEVAP";
                    break;
                case 200:
                    this.number = 200;
                    this.description = "Potential Evaporation Rate";
                    this.unit = "W m-2";
                    this.name = "PEVPR";
                    break;
                case 201:
                    this.number = 201;
                    this.description = "Snow Cover";
                    this.unit = "%";
                    this.name = "SNOWC";
                    break;
                case 202:
                    this.number = 202;
                    this.description = "Rain Fraction of Total Liquid Water";
                    this.unit = "non-dim";
                    this.name = "FRAIN";
                    break;
                case 203:
                    this.number = 203;
                    this.description = "Rime Factor";
                    this.unit = "non-dim";
                    this.name = "RIME";
                    break;
                case 204:
                    this.number = 204;
                    this.description = "Total Column Integrated Rain";
                    this.unit = "kg m-2";
                    this.name = "TCOLR";
                    break;
                case 205:
                    this.number = 205;
                    this.description = "Total Column Integrated Snow";
                    this.unit = "kg m-2";
                    this.name = "TCOLS";
                    break;
                // TIPD is "non-dim" here. The flat table has TIPD at Parameter(186), also
                // "non-dim".
                case 206:
                    this.number = 206;
                    this.description = "Total Icing Potential Diagnostic";
                    this.unit = "non-dim";
                    this.name = "TIPD";
                    break;
                case 207:
                    this.number = 207;
                    this.description = "Number concentration for ice particles";
                    this.unit = "non-dim";
                    this.name = "NCIP";
                    break;
                // Snow temperature, SNOT, also appears in setTemperature at code 18, in "K".
                case 208:
                    this.number = 208;
                    this.description = "Snow temperature";
                    this.unit = "K";
                    this.name = "SNOT";
                    break;
                case 209:
                    this.number = 209;
                    this.description = "Total column-integrated supercooled liquid water";
                    this.unit = "kg m-2";
                    this.name = "TCLSW";
                    break;
                case 210:
                    this.number = 210;
                    this.description = "Total column-integrated melting ice";
                    this.unit = "kg m-2";
                    this.name = "TCOLM";
                    break;
                // EMNP uses the unit "cm/day", written with a slash unlike most of this table.
                case 211:
                    this.number = 211;
                    this.description = "Evaporation - Precipitation";
                    this.unit = "cm/day";
                    this.name = "EMNP";
                    break;
                // Sublimation is given as an energy flux in "W m-2", not as a water mass. Only
                // Unit shows this; the name and description do not.
                case 212:
                    this.number = 212;
                    this.description = "Sublimation (evaporation from snow)";
                    this.unit = "W m-2";
                    this.name = "SBSNO";
                    break;
                case 213:
                    this.number = 213;
                    this.description = "Deep Convective Moistening Rate";
                    this.unit = "kg kg-1 s-1";
                    this.name = "CNVMR";
                    break;
                case 214:
                    this.number = 214;
                    this.description = "Shallow Convective Moistening Rate";
                    this.unit = "kg kg-1 s-1";
                    this.name = "SHAMR";
                    break;
                case 215:
                    this.number = 215;
                    this.description = "Vertical Diffusion Moistening Rate";
                    this.unit = "kg kg-1 s-1";
                    this.name = "VDFMR";
                    break;
                case 216:
                    this.number = 216;
                    this.description = "Condensation Pressure of Parcali";
                    this.unit = "Pa";
                    this.name = "CONDP";
                    break;
                case 217:
                    this.number = 217;
                    this.description = "Large scale moistening rate";
                    this.unit = "kg kg-1 s-1";
                    this.name = "LRGMR";
                    break;
                // The specific humidity values at codes 218 to 220 are in "kg kg-1".
                case 218:
                    this.number = 218;
                    this.description = "Specific humidity at top of viscous sublayer";
                    this.unit = "kg kg-1";
                    this.name = "QZ0";
                    break;
                case 219:
                    this.number = 219;
                    this.description = "Maximum specific humidity at 2m";
                    this.unit = "kg kg-1";
                    this.name = "QMAX";
                    break;
                case 220:
                    this.number = 220;
                    this.description = "Minimum specific humidity at 2m";
                    this.unit = "kg kg-1";
                    this.name = "QMIN";
                    break;
                case 221:
                    this.number = 221;
                    this.description = "Liquid precipitation (rainfall)";
                    this.unit = "kg m-2";
                    this.name = "ARAIN";
                    break;
                case 222:
                    this.number = 222;
                    this.description = "Snow temperature, depth-avg";
                    this.unit = "K";
                    this.name = "SNOWT";
                    break;
                // Codes 223 and 224 are nearest-grid-point variants of APCP and ACPCP at codes 8
                // and 10, with the same "kg m-2".
                case 223:
                    this.number = 223;
                    this.description = "Total precipitation (nearest grid point)";
                    this.unit = "kg m-2";
                    this.name = "APCPN";
                    break;
                case 224:
                    this.number = 224;
                    this.description = "Convective precipitation (nearest grid point)";
                    this.unit = "kg m-2";
                    this.name = "ACPCPN";
                    break;
                case 225:
                    this.number = 225;
                    this.description = "Freezing Rain";
                    this.unit = "kg m-2";
                    this.name = "FRZR";
                    break;
                // The unit "Numeric " ends with a space, so it does not compare equal to the
                // "Numeric" used elsewhere.
                case 226:
                    this.number = 226;
                    this.description = "Predominant Weather";
                    this.unit = "Numeric ";
                    this.name = "PWTHER";
                    break;
                case 227:
                    this.number = 227;
                    this.description = "Frozen Rain";
                    this.unit = "kg m-2";
                    this.name = "FROZR";
                    break;
                // Code 241 follows 227; codes 228 to 240 have no case.
                case 241:
                    this.number = 241;
                    this.description = "Total Snow";
                    this.unit = "kg m-2";
                    this.name = "TSNOW";
                    break;
                // Code 242 is the highest code here. 243 and above leave 0 and null.
                case 242:
                    this.number = 242;
                    this.description = "Relative Humidity with Respect to Precipitable Water";
                    this.unit = "%";
                    this.name = "RHPW";
                    break;
            }
        }

        /// <summary>
        /// Covers discipline 0, category 0, with codes 0 to 20. Unlike the other setters, each case
        /// copies the parameter into the field instead of a literal. The result is the same,
        /// because the case label equals the parameter. The assignment order also differs, but no
        /// field depends on another.
        /// </summary>
        private void setTemperature(int number)
        {

            // Every case assigns the field from the argument, so after a match Number equals the
            // argument. After a miss it keeps its earlier value.
            switch (number)
            {
                // Worked example: Parameter(0, 0, 0) gives TMP in "K", and 288.15 K is 15 degrees
                // Celsius.
                case 0:
                    this.number = number;
                    this.unit = "K";
                    this.name = "TMP";
                    this.description = "Temperature";
                    break;
                // Virtual temperature is in "K", like most entries here. The flat table's
                // Parameter(12) gives the same name.
                case 1:
                    this.number = number;
                    this.unit = "K";
                    this.name = "VTMP";
                    this.description = "Virtual Temperature";
                    break;
                case 2:
                    this.number = number;
                    this.unit = "K";
                    this.name = "POT";
                    this.description = "Potential Temperature";
                    break;
                case 3:
                    this.number = number;
                    this.unit = "K";
                    this.name = "EPOT";
                    this.description = "Pseudo-Adiabatic Potential Temperature (or Equivalent Potential Temperature)";
                    break;
                // The TMAX and TMIN descriptions end with a '*', kept as stored.
                case 4:
                    this.number = number;
                    this.unit = "K";
                    this.name = "TMAX";
                    this.description = "Maximum Temperature*";
                    break;
                case 5:
                    this.number = number;
                    this.unit = "K";
                    this.name = "TMIN";
                    this.description = "Minimum Temperature*";
                    break;
                // The dew point is in "K". The difference between TMP and DPT is the dew point
                // depression that code 7 names, so 293.15 and 288.15 give 5.
                case 6:
                    this.number = number;
                    this.unit = "K";
                    this.name = "DPT";
                    this.description = "Dew Point Temperature";
                    break;
                case 7:
                    this.number = number;
                    this.unit = "K";
                    this.name = "DEPR";
                    this.description = "Dew Point Depression (or Deficit)";
                    break;
                // Lapse rate is in "K m-1". A value of 0.0065 over 1000 m is a change of 6.5 K.
                case 8:
                    this.number = number;
                    this.unit = "K m-1";
                    this.name = "LAPR";
                    this.description = "Lapse Rate";
                    break;
                // An anomaly in "K" is a difference, so it converts to Celsius with no offset: 3 K
                // is 3 degrees.
                case 9:
                    this.number = number;
                    this.unit = "K";
                    this.name = "TMPA";
                    this.description = "Temperature Anomaly";
                    break;
                // Codes 10, 11 and 16 are fluxes in "W m-2", even though they sit in the
                // temperature table.
                case 10:
                    this.number = number;
                    this.unit = "W m-2";
                    this.name = "LHTFL";
                    this.description = "Latent Heat Net Flux";
                    break;
                case 11:
                    this.number = number;
                    this.unit = "W m-2";
                    this.name = "SHTFL";
                    this.description = "Sensible Heat Net Flux";
                    break;
                // The heat index and wind chill at codes 12 and 13 are in "K". Convert with the
                // 273.15 offset, so 303.15 is 30 degrees Celsius.
                case 12:
                    this.number = number;
                    this.unit = "K";
                    this.name = "HEATX";
                    this.description = "Heat Index";
                    break;
                case 13:
                    this.number = number;
                    this.unit = "K";
                    this.name = "WCF";
                    this.description = "Wind Chill Factor";
                    break;
                // The description ends with '*', like codes 4 and 5.
                case 14:
                    this.number = number;
                    this.unit = "K";
                    this.name = "MINDPD";
                    this.description = "Minimum Dew Point Depression*";
                    break;
                case 15:
                    this.number = number;
                    this.unit = "K";
                    this.name = "VPTMP";
                    this.description = "Virtual Potential Temperature";
                    break;
                case 16:
                    this.number = number;
                    this.unit = "W m-2";
                    this.name = "SNOHF";
                    this.description = "Snow Phase Change Heat Flux";
                    break;
                case 17:
                    this.number = number;
                    this.unit = "K";
                    this.name = "SKINT";
                    this.description = "Skin Temperature";
                    break;
                case 18:
                    this.number = number;
                    this.unit = "K";
                    this.name = "SNOT";
                    this.description = "Snow Temperature (top of snow)";
                    break;
                // The transfer coefficient is "Numeric". Code 20 is a diffusion coefficient in
                // "m2s-1", written without a space.
                case 19:
                    this.number = number;
                    this.unit = "Numeric";
                    this.name = "TTCHT";
                    this.description = "Turbulent Transfer Coefficient for Heat";
                    break;
                // Code 20 is the last one here; 21 and above leave 0 and null.
                case 20:
                    this.number = number;
                    this.unit = "m2s-1";
                    this.name = "TDCHT";
                    this.description = "Turbulent Diffusion Coefficient for Heat";
                    break;
            }
        }

        /// <summary>
        /// The only lookup the one-argument constructor uses, keyed on a single code with no
        /// category or discipline. It covers codes 1 to 126, 128 to 149, 153 to 187, 189 to 191,
        /// 193 to 197, 199 to 239 and 241 to 254. Code 0, the gaps and anything above 254 leave
        /// Number 0 and null strings. Units here use slash forms such as "m/s" and "W/m2", so they
        /// differ as text from the grouped tables for the same quantity.
        /// </summary>
        private void setGrib1Parameter(int number)
        {

            // These codes are unrelated to the grouped tables' numbers. Code 11 is TMP here, while
            // Parameter(11, 0, 0) is SHTFL.
            switch (number)
            {
                // Worked example: Parameter(1) gives PRES in "Pa". Parameter(0) matches no case
                // and leaves Number 0 with null strings.
                case 1:
                    this.number = 1;
                    this.description = "Pressure";
                    this.unit = "Pa";
                    this.name = "PRES";
                    break;
                // Parameter(2) gives PRMSL in "Pa", the same name and unit as Parameter(1, 3, 0).
                case 2:
                    this.number = 2;
                    this.description = "Pressure reduced to MSL";
                    this.unit = "Pa";
                    this.name = "PRMSL";
                    break;
                // Units in this table use slashes: "Pa/s" here is the "Pa s-1" of setMass code 2.
                case 3:
                    this.number = 3;
                    this.description = "Pressure tendency";
                    this.unit = "Pa/s";
                    this.name = "PTEND";
                    break;
                // Potential vorticity appears twice in this table: at code 4 in "K m2 kg-1 s-1"
                // and at code 149 in "m2/s/kg". The name PVORT is the same in both.
                case 4:
                    this.number = 4;
                    this.description = "Potential vorticity";
                    this.unit = "K m2 kg-1 s-1";
                    this.name = "PVORT";
                    break;
                case 5:
                    this.number = 5;
                    this.description = "ICAO Standard Atmosphere Reference Height";
                    this.unit = "m";
                    this.name = "ICAHT";
                    break;
                case 6:
                    this.number = 6;
                    this.description = "Geopotential";
                    this.unit = "m2/s2";
                    this.name = "GP";
                    break;
                case 7:
                    this.number = 7;
                    this.description = "Geopotential height";
                    this.unit = "gpm";
                    this.name = "HGT";
                    break;
                case 8:
                    this.number = 8;
                    this.description = "Geometric height";
                    this.unit = "m";
                    this.name = "DIST";
                    break;
                case 9:
                    this.number = 9;
                    this.description = "Standard deviation of height";
                    this.unit = "m";
                    this.name = "HSTDV";
                    break;
                // Total ozone is in "Dobson". One Dobson unit is about 2.14e-5 kg m-2, so 300
                // Dobson is about 0.0064. Code 237 gives total ozone again in "kg/m2".
                case 10:
                    this.number = 10;
                    this.description = "Total ozone";
                    this.unit = "Dobson";
                    this.name = "TOZNE";
                    break;
                // Worked example: Parameter(11) gives TMP, the same name as Parameter(0, 0, 0),
                // but with Number 11.
                case 11:
                    this.number = 11;
                    this.description = "Temperature";
                    this.unit = "K";
                    this.name = "TMP";
                    break;
                case 12:
                    this.number = 12;
                    this.description = "Virtual temperature";
                    this.unit = "K";
                    this.name = "VTMP";
                    break;
                case 13:
                    this.number = 13;
                    this.description = "Potential temperature";
                    this.unit = "K";
                    this.name = "POT";
                    break;
                case 14:
                    this.number = 14;
                    this.description = "Pseudo-adiabatic potential temperature or equivalent potential temperature";
                    this.unit = "K";
                    this.name = "EPOT";
                    break;
                case 15:
                    this.number = 15;
                    this.description = "Maximum temperature";
                    this.unit = "K";
                    this.name = "TMAX";
                    break;
                case 16:
                    this.number = 16;
                    this.description = "Minimum temperature";
                    this.unit = "K";
                    this.name = "TMIN";
                    break;
                case 17:
                    this.number = 17;
                    this.description = "Dew point temperature";
                    this.unit = "K";
                    this.name = "DPT";
                    break;
                case 18:
                    this.number = 18;
                    this.description = "Dew point depression (or deficit)";
                    this.unit = "K";
                    this.name = "DEPR";
                    break;
                case 19:
                    this.number = 19;
                    this.description = "Lapse rate";
                    this.unit = "K/m";
                    this.name = "LAPR";
                    break;
                case 20:
                    this.number = 20;
                    this.description = "Visibility";
                    this.unit = "m";
                    this.name = "VIS";
                    break;
                // Codes 21 to 23 are radar spectra with unit "-". The wave spectra at codes 28 to
                // 30 use "" instead.
                case 21:
                    this.number = 21;
                    this.description = "Radar Spectra (1)";
                    this.unit = "-";
                    this.name = "RDSP1";
                    break;
                case 22:
                    this.number = 22;
                    this.description = "Radar Spectra (2)";
                    this.unit = "-";
                    this.name = "RDSP2";
                    break;
                case 23:
                    this.number = 23;
                    this.description = "Radar Spectra (3)";
                    this.unit = "-";
                    this.name = "RDSP3";
                    break;
                // PLI is code 24 here and code 0 in setCAPE, so Number differs between the two
                // tables for the same name.
                case 24:
                    this.number = 24;
                    this.description = "Parcel lifted index (to 500 hPa)";
                    this.unit = "K";
                    this.name = "PLI";
                    break;
                case 25:
                    this.number = 25;
                    this.description = "Temperature anomaly";
                    this.unit = "K";
                    this.name = "TMPA";
                    break;
                case 26:
                    this.number = 26;
                    this.description = "Pressure anomaly";
                    this.unit = "Pa";
                    this.name = "PRESA";
                    break;
                case 27:
                    this.number = 27;
                    this.description = "Geopotential height anomaly";
                    this.unit = "gpm";
                    this.name = "GPA";
                    break;
                // The spectra here store an empty unit, where setWaves stores "-".
                case 28:
                    this.number = 28;
                    this.description = "Wave Spectra (1)";
                    this.unit = "";
                    this.name = "WVSP1";
                    break;
                case 29:
                    this.number = 29;
                    this.description = "Wave Spectra (2)";
                    this.unit = "";
                    this.name = "WVSP2";
                    break;
                case 30:
                    this.number = 30;
                    this.description = "Wave Spectra (3)";
                    this.unit = "";
                    this.name = "WVSP3";
                    break;
                // The wind direction unit here reads "deg true", a fourth spelling of the
                // direction unit across the tables.
                case 31:
                    this.number = 31;
                    this.description = "Wind direction (from which blowing)";
                    this.unit = "deg true";
                    this.name = "WDIR";
                    break;
                // Wind speed is in "m/s". setMomentum code 1 gives the same name in "m s-1".
                case 32:
                    this.number = 32;
                    this.description = "Wind speed";
                    this.unit = "m/s";
                    this.name = "WIND";
                    break;
                // Codes 33 and 34 are the U and V wind pair in "m/s", named UGRD and VGRD as in
                // the momentum table.
                case 33:
                    this.number = 33;
                    this.description = "u-component of wind";
                    this.unit = "m/s";
                    this.name = "UGRD";
                    break;
                case 34:
                    this.number = 34;
                    this.description = "v-component of wind";
                    this.unit = "m/s";
                    this.name = "VGRD";
                    break;
                case 35:
                    this.number = 35;
                    this.description = "Stream function";
                    this.unit = "m2/s";
                    this.name = "STRM";
                    break;
                case 36:
                    this.number = 36;
                    this.description = "Velocity potential";
                    this.unit = "m2/s";
                    this.name = "VPOT";
                    break;
                case 37:
                    this.number = 37;
                    this.description = "Montgomery stream function";
                    this.unit = "m2/s2";
                    this.name = "MNTSF";
                    break;
                // Units of the form "/s" here correspond to "s-1" in the grouped tables. Code 136
                // writes "1/s" for the same kind of unit.
                case 38:
                    this.number = 38;
                    this.description = "Sigma coordinate vertical velocity";
                    this.unit = "/s";
                    this.name = "SGCVV";
                    break;
                case 39:
                    this.number = 39;
                    this.description = "Vertical velocity (pressure)";
                    this.unit = "Pa/s";
                    this.name = "VVEL";
                    break;
                case 40:
                    this.number = 40;
                    this.description = "Vertical velocity (geometric)";
                    this.unit = "m/s";
                    this.name = "DZDT";
                    break;
                case 41:
                    this.number = 41;
                    this.description = "Absolute vorticity";
                    this.unit = "/s";
                    this.name = "ABSV";
                    break;
                case 42:
                    this.number = 42;
                    this.description = "Absolute divergence";
                    this.unit = "/s";
                    this.name = "ABSD";
                    break;
                case 43:
                    this.number = 43;
                    this.description = "Relative vorticity";
                    this.unit = "/s";
                    this.name = "RELV";
                    break;
                case 44:
                    this.number = 44;
                    this.description = "Relative divergence";
                    this.unit = "/s";
                    this.name = "RELD";
                    break;
                case 45:
                    this.number = 45;
                    this.description = "Vertical u-component shear";
                    this.unit = "/s";
                    this.name = "VUCSH";
                    break;
                case 46:
                    this.number = 46;
                    this.description = "Vertical v-component shear";
                    this.unit = "/s";
                    this.name = "VVCSH";
                    break;
                // Codes 47 to 50 mirror setCurrents codes 0 to 3, with the names DIRC, SPC, UOGRD
                // and VOGRD.
                case 47:
                    this.number = 47;
                    this.description = "Direction of current";
                    this.unit = "Degree true";
                    this.name = "DIRC";
                    break;
                case 48:
                    this.number = 48;
                    this.description = "Speed of current";
                    this.unit = "m/s";
                    this.name = "SPC";
                    break;
                case 49:
                    this.number = 49;
                    this.description = "u-component of current";
                    this.unit = "m/s";
                    this.name = "UOGRD";
                    break;
                case 50:
                    this.number = 50;
                    this.description = "v-component of current";
                    this.unit = "m/s";
                    this.name = "VOGRD";
                    break;
                // Codes 51 to 57 follow the order of setMoisture codes 0 to 6, so the flat code is
                // the moisture code plus 51. Parameter(53) is MIXR, moisture code 2.
                case 51:
                    this.number = 51;
                    this.description = "Specific humidity";
                    this.unit = "kg/kg";
                    this.name = "SPFH";
                    break;
                case 52:
                    this.number = 52;
                    this.description = "Relative humidity";
                    this.unit = "%";
                    this.name = "RH";
                    break;
                case 53:
                    this.number = 53;
                    this.description = "Humidity mixing ratio";
                    this.unit = "kg/kg";
                    this.name = "MIXR";
                    break;
                case 54:
                    this.number = 54;
                    this.description = "Precipitable water";
                    this.unit = "kg/m2";
                    this.name = "PWAT";
                    break;
                case 55:
                    this.number = 55;
                    this.description = "Vapor pressure";
                    this.unit = "Pa";
                    this.name = "VAPP";
                    break;
                case 56:
                    this.number = 56;
                    this.description = "Saturation deficit";
                    this.unit = "Pa";
                    this.name = "SATD";
                    break;
                case 57:
                    this.number = 57;
                    this.description = "Evaporation";
                    this.unit = "kg/m2";
                    this.name = "EVP";
                    break;
                // Code 58 breaks that run with CICE, a cloud entry.
                case 58:
                    this.number = 58;
                    this.description = "Cloud Ice";
                    this.unit = "kg/m2";
                    this.name = "CICE";
                    break;
                // The precipitation rate is in "kg/m2/s", the slash form of "kg m-2 s-1".
                case 59:
                    this.number = 59;
                    this.description = "Precipitation rate";
                    this.unit = "kg/m2/s";
                    this.name = "PRATE";
                    break;
                case 60:
                    this.number = 60;
                    this.description = "Thunderstorm probability";
                    this.unit = "%";
                    this.name = "TSTM";
                    break;
                // Codes 61 to 63 are total, large-scale and convective precipitation, the same
                // trio as setMoisture codes 8 to 10.
                case 61:
                    this.number = 61;
                    this.description = "Total precipitation";
                    this.unit = "kg/m2";
                    this.name = "APCP";
                    break;
                case 62:
                    this.number = 62;
                    this.description = "Large scale precipitation (non-conv.)";
                    this.unit = "kg/m2";
                    this.name = "NCPCP";
                    break;
                case 63:
                    this.number = 63;
                    this.description = "Convective precipitation";
                    this.unit = "kg/m2";
                    this.name = "ACPCP";
                    break;
                case 64:
                    this.number = 64;
                    this.description = "Snowfall rate water equivalent";
                    this.unit = "kg/m2/s";
                    this.name = "SRWEQ";
                    break;
                case 65:
                    this.number = 65;
                    this.description = "Water equiv. of accum. snow depth";
                    this.unit = "kg/m2";
                    this.name = "WEASD";
                    break;
                case 66:
                    this.number = 66;
                    this.description = "Snow depth";
                    this.unit = "m";
                    this.name = "SNOD";
                    break;
                case 67:
                    this.number = 67;
                    this.description = "Mixed layer depth";
                    this.unit = "m";
                    this.name = "MIXHT";
                    break;
                // Codes 68 to 70 are ocean thermocline depths in metres. None of the grouped
                // setters has these names.
                case 68:
                    this.number = 68;
                    this.description = "Transient thermocline depth";
                    this.unit = "m";
                    this.name = "TTHDP";
                    break;
                case 69:
                    this.number = 69;
                    this.description = "Main thermocline depth";
                    this.unit = "m";
                    this.name = "MTHD";
                    break;
                case 70:
                    this.number = 70;
                    this.description = "Main thermocline anomaly";
                    this.unit = "m";
                    this.name = "MTHA";
                    break;
                // Codes 71 to 75 match setCloud codes 1 to 5 by name, so the flat code is the
                // cloud code plus 70.
                case 71:
                    this.number = 71;
                    this.description = "Total cloud cover";
                    this.unit = "%";
                    this.name = "TCDC";
                    break;
                case 72:
                    this.number = 72;
                    this.description = "Convective cloud cover";
                    this.unit = "%";
                    this.name = "CDCON";
                    break;
                case 73:
                    this.number = 73;
                    this.description = "Low cloud cover";
                    this.unit = "%";
                    this.name = "LCDC";
                    break;
                case 74:
                    this.number = 74;
                    this.description = "Medium cloud cover";
                    this.unit = "%";
                    this.name = "MCDC";
                    break;
                case 75:
                    this.number = 75;
                    this.description = "High cloud cover";
                    this.unit = "%";
                    this.name = "HCDC";
                    break;
                case 76:
                    this.number = 76;
                    this.description = "Cloud water";
                    this.unit = "kg/m2";
                    this.name = "CWAT";
                    break;
                case 77:
                    this.number = 77;
                    this.description = "Best lifted index (to 500 hPa)";
                    this.unit = "K";
                    this.name = "BLI";
                    break;
                case 78:
                    this.number = 78;
                    this.description = "Convective snow";
                    this.unit = "kg/m2";
                    this.name = "SNOC";
                    break;
                case 79:
                    this.number = 79;
                    this.description = "Large scale snow";
                    this.unit = "kg/m2";
                    this.name = "SNOL";
                    break;
                // Worked example: Parameter(80) gives WTMP in "K", as Parameter(0, 3, 10) does
                // with Number 0.
                case 80:
                    this.number = 80;
                    this.description = "Water Temperature";
                    this.unit = "K";
                    this.name = "WTMP";
                    break;
                // The description states that land is 1 and sea is 0, with unit "proportion".
                case 81:
                    this.number = 81;
                    this.description = "Land cover (land=1, sea=0) (see note)";
                    this.unit = "proportion";
                    this.name = "LAND";
                    break;
                case 82:
                    this.number = 82;
                    this.description = "Deviation of sea level from mean";
                    this.unit = "m";
                    this.name = "DSLM";
                    break;
                // Surface roughness is in metres. No grouped setter has SFCR.
                case 83:
                    this.number = 83;
                    this.description = "Surface roughness";
                    this.unit = "m";
                    this.name = "SFCR";
                    break;
                case 84:
                    this.number = 84;
                    this.description = "Albedo";
                    this.unit = "%";
                    this.name = "ALBDO";
                    break;
                // Soil temperature and soil moisture are codes 85 and 86. SOILW at code 144 gives
                // a volumetric fraction instead of "kg/m2".
                case 85:
                    this.number = 85;
                    this.description = "Soil temperature";
                    this.unit = "K";
                    this.name = "TSOIL";
                    break;
                case 86:
                    this.number = 86;
                    this.description = "Soil moisture content";
                    this.unit = "kg/m2";
                    this.name = "SOILM";
                    break;
                case 87:
                    this.number = 87;
                    this.description = "Vegetation";
                    this.unit = "%";
                    this.name = "VEG";
                    break;
                // Salinity is stored as "kg/kg", a mass ratio, so 0.035 is 35 grams of salt per
                // kilogram.
                case 88:
                    this.number = 88;
                    this.description = "Salinity";
                    this.unit = "kg/kg";
                    this.name = "SALTY";
                    break;
                case 89:
                    this.number = 89;
                    this.description = "Density";
                    this.unit = "kg/m3";
                    this.name = "DEN";
                    break;
                case 90:
                    this.number = 90;
                    this.description = "Water runoff";
                    this.unit = "kg/m2";
                    this.name = "WATR";
                    break;
                // Ice cover uses lower-case "proportion" here and "Proportion" in setIce code 0.
                case 91:
                    this.number = 91;
                    this.description = "Ice cover (ice=1, no ice=0) (See Note)";
                    this.unit = "proportion";
                    this.name = "ICEC";
                    break;
                case 92:
                    this.number = 92;
                    this.description = "Ice thickness";
                    this.unit = "m";
                    this.name = "ICETK";
                    break;
                case 93:
                    this.number = 93;
                    this.description = "Direction of ice drift";
                    this.unit = "deg true";
                    this.name = "DICED";
                    break;
                // Codes 91 to 98 carry the ice names of setIce codes 0 to 7 in the same order, so
                // the flat code is the ice code plus 91.
                case 94:
                    this.number = 94;
                    this.description = "Speed of ice drift";
                    this.unit = "m/s";
                    this.name = "SICED";
                    break;
                case 95:
                    this.number = 95;
                    this.description = "u-component of ice drift";
                    this.unit = "m/s";
                    this.name = "UICE";
                    break;
                case 96:
                    this.number = 96;
                    this.description = "v-component of ice drift";
                    this.unit = "m/s";
                    this.name = "VICE";
                    break;
                case 97:
                    this.number = 97;
                    this.description = "Ice growth rate";
                    this.unit = "m/s";
                    this.name = "ICEG";
                    break;
                case 98:
                    this.number = 98;
                    this.description = "Ice divergence";
                    this.unit = "m/s";
                    this.name = "ICED";
                    break;
                case 99:
                    this.number = 99;
                    this.description = "Snow melt";
                    this.unit = "kg/m2";
                    this.name = "SNOM";
                    break;
                // Codes 100 to 110 are wave heights, directions and periods. Parameter(100) gives
                // HTSGW in "m".
                case 100:
                    this.number = 100;
                    this.description = "Significant height of combined wind waves and swell";
                    this.unit = "m";
                    this.name = "HTSGW";
                    break;
                case 101:
                    this.number = 101;
                    this.description = "Direction of wind waves (from which)";
                    this.unit = "Degree true";
                    this.name = "WVDIR";
                    break;
                // Code 102 is named WVHGT and code 103 WVPER, while setWaves gives the same
                // descriptions the names SHWW and MPWW. Matching these entries across tables by
                // name fails.
                case 102:
                    this.number = 102;
                    this.description = "Significant height of wind waves";
                    this.unit = "m";
                    this.name = "WVHGT";
                    break;
                case 103:
                    this.number = 103;
                    this.description = "Mean period of wind waves";
                    this.unit = "s";
                    this.name = "WVPER";
                    break;
                case 104:
                    this.number = 104;
                    this.description = "Direction of swell waves";
                    this.unit = "Degree true";
                    this.name = "SWDIR";
                    break;
                case 105:
                    this.number = 105;
                    this.description = "Significant height of swell waves";
                    this.unit = "m";
                    this.name = "SWELL";
                    break;
                case 106:
                    this.number = 106;
                    this.description = "Mean period of swell waves";
                    this.unit = "s";
                    this.name = "SWPER";
                    break;
                // The directions in this block use "Degree true" with a capital D, while setWaves
                // uses "degree true" for the same names.
                case 107:
                    this.number = 107;
                    this.description = "Primary wave direction";
                    this.unit = "Degree true";
                    this.name = "DIRPW";
                    break;
                case 108:
                    this.number = 108;
                    this.description = "Primary wave mean period";
                    this.unit = "s";
                    this.name = "PERPW";
                    break;
                case 109:
                    this.number = 109;
                    this.description = "Secondary wave direction";
                    this.unit = "Degree true";
                    this.name = "DIRSW";
                    break;
                case 110:
                    this.number = 110;
                    this.description = "Secondary wave mean period";
                    this.unit = "s";
                    this.name = "PERSW";
                    break;
                case 111:
                    this.number = 111;
                    this.description = "Net short-wave radiation flux (surface)";
                    this.unit = "W/m2";
                    this.name = "NSWRS";
                    break;
                case 112:
                    this.number = 112;
                    this.description = "Net long wave radiation flux (surface)";
                    this.unit = "W/m2";
                    this.name = "NLWRS";
                    break;
                // Several units from code 113 onward end with a space, as in "W/m2 ", and do not
                // compare equal to the same text without it.
                case 113:
                    this.number = 113;
                    this.description = "Net short-wave radiation flux (top of atmosphere)";
                    this.unit = "W/m2 ";
                    this.name = "NSWRT";
                    break;
                case 114:
                    this.number = 114;
                    this.description = "Net long wave radiation flux (top of atmosphere)";
                    this.unit = "W/m2 ";
                    this.name = "NLWRT";
                    break;
                case 115:
                    this.number = 115;
                    this.description = "Long wave radiation flux";
                    this.unit = "W/m2 ";
                    this.name = "LWAVR";
                    break;
                case 116:
                    this.number = 116;
                    this.description = "Short wave radiation flux";
                    this.unit = "W/m2 ";
                    this.name = "SWAVR";
                    break;
                case 117:
                    this.number = 117;
                    this.description = "Global radiation flux";
                    this.unit = "W/m2 ";
                    this.name = "GRAD";
                    break;
                case 118:
                    this.number = 118;
                    this.description = "Brightness temperature";
                    this.unit = "K";
                    this.name = "BRTMP";
                    break;
                case 119:
                    this.number = 119;
                    this.description = "Radiance (with respect to wave number)";
                    this.unit = "W/m/sr";
                    this.name = "LWRAD";
                    break;
                case 120:
                    this.number = 120;
                    this.description = "Radiance (with respect to wave length)";
                    this.unit = "W/m3/sr";
                    this.name = "SWRAD";
                    break;
                case 121:
                    this.number = 121;
                    this.description = "Latent heat net flux";
                    this.unit = "W/m2 ";
                    this.name = "LHTFL";
                    break;
                case 122:
                    this.number = 122;
                    this.description = "Sensible heat net flux";
                    this.unit = "W/m2 ";
                    this.name = "SHTFL";
                    break;
                case 123:
                    this.number = 123;
                    this.description = "Boundary layer dissipation";
                    this.unit = "W/m2 ";
                    this.name = "BLYDP";
                    break;
                case 124:
                    this.number = 124;
                    this.description = "Momentum flux, u component";
                    this.unit = "N/m2 ";
                    this.name = "UFLX";
                    break;
                case 125:
                    this.number = 125;
                    this.description = "Momentum flux, v component";
                    this.unit = "N/m2 ";
                    this.name = "VFLX";
                    break;
                case 126:
                    this.number = 126;
                    this.description = "Wind mixing energy";
                    this.unit = "J";
                    this.name = "WMIXE";
                    break;
                // Code 128 follows 126; code 127 has no case.
                case 128:
                    // Codes 128 to 130 are three sea-level pressure reductions in "Pa". Only MSLMA
                    // and MSLET also appear in setMass.
                    this.number = 128;
                    this.description = "Mean Sea Level Pressure (Standard Atmosphere Reduction)";
                    this.unit = "Pa";
                    this.name = "MSLSA";
                    break;
                case 129:
                    this.number = 129;
                    this.description = "Mean Sea Level Pressure (MAPS System Reduction)";
                    this.unit = "Pa";
                    this.name = "MSLMA";
                    break;
                case 130:
                    this.number = 130;
                    this.description = "Mean Sea Level Pressure (NAM Model Reduction)";
                    this.unit = "Pa";
                    this.name = "MSLET";
                    break;
                case 131:
                    this.number = 131;
                    this.description = "Surface lifted index";
                    this.unit = "K";
                    this.name = "LFTX";
                    break;
                // 4LFTX starts with a digit, as do 5WAVH and 5WAVA. Code that treats names as
                // identifiers must allow that.
                case 132:
                    this.number = 132;
                    this.description = "Best (4 layer) lifted index";
                    this.unit = "K";
                    this.name = "4LFTX";
                    break;
                case 133:
                    this.number = 133;
                    this.description = "K index";
                    this.unit = "K";
                    this.name = "KX";
                    break;
                case 134:
                    this.number = 134;
                    this.description = "Sweat index";
                    this.unit = "K";
                    this.name = "SX";
                    break;
                case 135:
                    this.number = 135;
                    this.description = "Horizontal moisture divergence";
                    this.unit = "kg/kg/s";
                    this.name = "MCONV";
                    break;
                case 136:
                    this.number = 136;
                    this.description = "Vertical speed shear";
                    this.unit = "1/s";
                    this.name = "VWSH";
                    break;
                case 137:
                    this.number = 137;
                    this.description = "3-hr pressure tendency Std. Atmos. Reduction";
                    this.unit = "Pa/s";
                    this.name = "TSLSA";
                    break;
                // The Brunt-Vaisala frequency squared is in "1/s2". Its square root is the
                // frequency, so 1e-4 gives 0.01 per second.
                case 138:
                    this.number = 138;
                    this.description = "Brunt-Vaisala frequency (squared)";
                    this.unit = "1/s2";
                    this.name = "BVF2";
                    break;
                case 139:
                    this.number = 139;
                    this.description = "Potential vorticity (density weighted)";
                    this.unit = "1/s/m";
                    this.name = "PVMW";
                    break;
                // Codes 140 to 143 are yes-or-no flags, 1 or 0 as their descriptions state, with
                // unit "non-dim".
                case 140:
                    this.number = 140;
                    this.description = "Categorical rain (yes=1; no=0)";
                    this.unit = "non-dim";
                    this.name = "CRAIN";
                    break;
                case 141:
                    this.number = 141;
                    this.description = "Categorical freezing rain (yes=1; no=0)";
                    this.unit = "non-dim";
                    this.name = "CFRZR";
                    break;
                case 142:
                    this.number = 142;
                    this.description = "Categorical ice pellets (yes=1; no=0)";
                    this.unit = "non-dim";
                    this.name = "CICEP";
                    break;
                case 143:
                    this.number = 143;
                    this.description = "Categorical snow (yes=1; no=0)";
                    this.unit = "non-dim";
                    this.name = "CSNOW";
                    break;
                // Volumetric soil moisture is a "fraction", so 0.3 means 30 percent of the soil
                // volume is water.
                case 144:
                    this.number = 144;
                    this.description = "Volumetric soil moisture content";
                    this.unit = "fraction";
                    this.name = "SOILW";
                    break;
                case 145:
                    this.number = 145;
                    this.description = "Potential evaporation rate";
                    this.unit = "W/m2";
                    this.name = "PEVPR";
                    break;
                case 146:
                    this.number = 146;
                    this.description = "Cloud work function";
                    this.unit = "J/kg";
                    this.name = "CWORK";
                    break;
                case 147:
                    this.number = 147;
                    this.description = "Zonal flux of gravity wave stress";
                    this.unit = "N/m2";
                    this.name = "UGWD";
                    break;
                case 148:
                    this.number = 148;
                    this.description = "Meridional flux of gravity wave stress";
                    this.unit = "N/m2";
                    this.name = "VGWD";
                    break;
                case 149:
                    this.number = 149;
                    this.description = "Potential vorticity";
                    this.unit = "m2/s/kg";
                    this.name = "PVORT";
                    break;
                // Code 153 follows 149; codes 150 to 152 have no case.
                case 153:
                    // Code 153 has the name of setMoisture code 22, in "kg/kg".
                    this.number = 153;
                    this.description = "Cloud Mixing Ratio";
                    this.unit = "kg/kg";
                    this.name = "CLWMR";
                    break;
                // The ozone mixing ratio is a mass ratio in "kg/kg", so 1e-6 is one milligram of
                // ozone per kilogram of air.
                case 154:
                    this.number = 154;
                    this.description = "Ozone mixing ratio";
                    this.unit = "kg/kg";
                    this.name = "O3MR";
                    break;
                case 155:
                    this.number = 155;
                    this.description = "Ground Heat Flux";
                    this.unit = "W/m2";
                    this.name = "GFLUX";
                    break;
                case 156:
                    this.number = 156;
                    this.description = "Convective inhibition";
                    this.unit = "J/kg";
                    this.name = "CIN";
                    break;
                // Codes 156 to 158 are energies per mass in "J/kg".
                case 157:
                    this.number = 157;
                    this.description = "Convective Available Potential Energy";
                    this.unit = "J/kg";
                    this.name = "CAPE";
                    break;
                case 158:
                    this.number = 158;
                    this.description = "Turbulent Kinetic Energy";
                    this.unit = "J/kg";
                    this.name = "TKE";
                    break;
                case 159:
                    this.number = 159;
                    this.description = "Condensation pressure of parcel lifted from indicated surface";
                    this.unit = "Pa";
                    this.name = "CONDP";
                    break;
                // Codes 160 to 169 are clear-sky, cloud-forcing and band-split solar fluxes, all
                // in "W/m2" with no trailing space.
                case 160:
                    this.number = 160;
                    this.description = "Clear Sky Upward Solar Flux";
                    this.unit = "W/m2";
                    this.name = "CSUSF";
                    break;
                case 161:
                    this.number = 161;
                    this.description = "Clear Sky Downward Solar Flux";
                    this.unit = "W/m2";
                    this.name = "CSDSF";
                    break;
                case 162:
                    this.number = 162;
                    this.description = "Clear Sky upward long wave flux";
                    this.unit = "W/m2";
                    this.name = "CSULF";
                    break;
                case 163:
                    this.number = 163;
                    this.description = "Clear Sky downward long wave flux";
                    this.unit = "W/m2";
                    this.name = "CSDLF";
                    break;
                case 164:
                    this.number = 164;
                    this.description = "Cloud forcing net solar flux";
                    this.unit = "W/m2";
                    this.name = "CFNSF";
                    break;
                case 165:
                    this.number = 165;
                    this.description = "Cloud forcing net long wave flux";
                    this.unit = "W/m2";
                    this.name = "CFNLF";
                    break;
                case 166:
                    this.number = 166;
                    this.description = "Visible beam downward solar flux";
                    this.unit = "W/m2";
                    this.name = "VBDSF";
                    break;
                case 167:
                    this.number = 167;
                    this.description = "Visible diffuse downward solar flux";
                    this.unit = "W/m2";
                    this.name = "VDDSF";
                    break;
                case 168:
                    this.number = 168;
                    this.description = "Near IR beam downward solar flux";
                    this.unit = "W/m2";
                    this.name = "NBDSF";
                    break;
                case 169:
                    this.number = 169;
                    this.description = "Near IR diffuse downward solar flux";
                    this.unit = "W/m2";
                    this.name = "NDDSF";
                    break;
                case 170:
                    this.number = 170;
                    this.description = "Rain water mixing ratio";
                    this.unit = "kg/kg";
                    this.name = "RWMR";
                    break;
                case 171:
                    this.number = 171;
                    this.description = "Snow mixing ratio";
                    this.unit = "kg/kg";
                    this.name = "SNMR";
                    break;
                case 172:
                    this.number = 172;
                    this.description = "Momentum flux";
                    this.unit = "N/m2";
                    this.name = "MFLX";
                    break;
                // Codes 173 to 175 are model surface and layer indexes with unit "non-dim".
                // setMass code 210 gives LMH with an empty unit instead.
                case 173:
                    this.number = 173;
                    this.description = "Mass point model surface";
                    this.unit = "non-dim";
                    this.name = "LMH";
                    break;
                case 174:
                    this.number = 174;
                    this.description = "Velocity point model surface";
                    this.unit = "non-dim";
                    this.name = "LMV";
                    break;
                case 175:
                    this.number = 175;
                    this.description = "Model layer number (from bottom up)";
                    this.unit = "non-dim";
                    this.name = "MLYNO";
                    break;
                // Latitude runs from -90 to +90, as the description states, with unit "deg".
                case 176:
                    this.number = 176;
                    this.description = "latitude (-90 to +90)";
                    this.unit = "deg";
                    this.name = "NLAT";
                    break;
                // East longitude runs from 0 to 360. To get a signed value, subtract 360 when the
                // value is above 180, so 350 becomes -10.
                case 177:
                    this.number = 177;
                    this.description = "east longitude (0-360)";
                    this.unit = "deg";
                    this.name = "ELON";
                    break;
                case 178:
                    this.number = 178;
                    this.description = "Ice mixing ratio";
                    this.unit = "kg/kg";
                    this.name = "ICMR";
                    break;
                case 179:
                    this.number = 179;
                    this.description = "Graupel mixing ratio";
                    this.unit = "kg/kg";
                    this.name = "GRMR";
                    break;
                // The surface wind gust is in "m/s", under the name GUST that setMomentum uses at
                // code 22.
                case 180:
                    this.number = 180;
                    this.description = "Surface wind gust";
                    this.unit = "m/s";
                    this.name = "GUST";
                    break;
                case 181:
                    this.number = 181;
                    this.description = "x-gradient of log pressure";
                    this.unit = "1/m";
                    this.name = "LPSX";
                    break;
                case 182:
                    this.number = 182;
                    this.description = "y-gradient of log pressure";
                    this.unit = "1/m";
                    this.name = "LPSY";
                    break;
                case 183:
                    this.number = 183;
                    this.description = "x-gradient of height";
                    this.unit = "m/m";
                    this.name = "HGTX";
                    break;
                case 184:
                    this.number = 184;
                    this.description = "y-gradient of height";
                    this.unit = "m/m";
                    this.name = "HGTY";
                    break;
                case 185:
                    this.number = 185;
                    this.description = "Turbulence Potential Forecast Index";
                    this.unit = "non-dim";
                    this.name = "TPFI";
                    break;
                case 186:
                    this.number = 186;
                    this.description = "Total Icing Potential Diagnostic";
                    this.unit = "non-dim";
                    this.name = "TIPD";
                    break;
                case 187:
                    this.number = 187;
                    this.description = "Lightning";
                    this.unit = "non-dim";
                    this.name = "LTNG";
                    break;
                // Code 189 follows 187; code 188 has no case.
                case 189:
                    this.number = 189;
                    this.description = "Virtual potential temperature";
                    this.unit = "K";
                    this.name = "VPTMP";
                    break;
                case 190:
                    this.number = 190;
                    this.description = "Storm relative helicity";
                    this.unit = "m2/s2";
                    this.name = "HLCY";
                    break;
                // The unit "numeric" is lower case here, while other entries write "Numeric".
                case 191:
                    this.number = 191;
                    this.description = "Probability from ensemble";
                    this.unit = "numeric";
                    this.name = "PROB";
                    break;
                // Code 193 follows 191; code 192 has no case.
                case 193:
                    // The probability of precipitation is in "%", so 30 means a 30 percent chance.
                    this.number = 193;
                    this.description = "Probability of precipitation";
                    this.unit = "%";
                    this.name = "POP";
                    break;
                case 194:
                    this.number = 194;
                    this.description = "Percent of frozen precipitation";
                    this.unit = "%";
                    this.name = "CPOFP";
                    break;
                case 195:
                    this.number = 195;
                    this.description = "Probability of freezing precipitation";
                    this.unit = "%";
                    this.name = "CPOZP";
                    break;
                // Codes 196 and 197 are the storm motion U and V in "m/s".
                case 196:
                    this.number = 196;
                    this.description = "u-component of storm motion";
                    this.unit = "m/s";
                    this.name = "USTM";
                    break;
                case 197:
                    this.number = 197;
                    this.description = "v-component of storm motion";
                    this.unit = "m/s";
                    this.name = "VSTM";
                    break;
                // Code 199 follows 197; code 198 has no case.
                case 199:
                    // Codes 199, 200 and 210 give evaporation and transpiration as energy fluxes
                    // in "W/m2".
                    this.number = 199;
                    this.description = "Direct evaporation from bare soil";
                    this.unit = "W/m2";
                    this.name = "EVBS";
                    break;
                case 200:
                    this.number = 200;
                    this.description = "Canopy water evaporation";
                    this.unit = "W/m2";
                    this.name = "EVCW";
                    break;
                case 201:
                    this.number = 201;
                    this.description = "Ice-free water surface";
                    this.unit = "%";
                    this.name = "ICWAT";
                    break;
                case 202:
                    this.number = 202;
                    this.description = "Convective weather detection index";
                    this.unit = "non-dim";
                    this.name = "CWDI";
                    break;
                case 203:
                    this.number = 203;
                    this.description = "VAFTAD";
                    this.unit = "log10(kg/m3)";
                    this.name = "VAFTD";
                    break;
                case 204:
                    this.number = 204;
                    this.description = "downward short wave rad. flux";
                    this.unit = "W/m2";
                    this.name = "DSWRF";
                    break;
                case 205:
                    this.number = 205;
                    this.description = "downward long wave rad. flux";
                    this.unit = "W/m2";
                    this.name = "DLWRF";
                    break;
                case 206:
                    this.number = 206;
                    this.description = "Ultra violet index (1 hour integration centered at solar noon)";
                    this.unit = "W/m2";
                    this.name = "UVI";
                    break;
                case 207:
                    this.number = 207;
                    this.description = "Moisture availability";
                    this.unit = "%";
                    this.name = "MSTAV";
                    break;
                // The exchange coefficient unit "(kg/m3)(m/s)" is a density times a speed, which
                // equals kg m-2 s-1.
                case 208:
                    this.number = 208;
                    this.description = "Exchange coefficient";
                    this.unit = "(kg/m3)(m/s)";
                    this.name = "SFEXC";
                    break;
                case 209:
                    this.number = 209;
                    this.description = "No. of mixed layers next to surface";
                    this.unit = "integer";
                    this.name = "MIXLY";
                    break;
                case 210:
                    this.number = 210;
                    this.description = "Transpiration";
                    this.unit = "W/m2";
                    this.name = "TRANS";
                    break;
                case 211:
                    this.number = 211;
                    this.description = "upward short wave rad. flux";
                    this.unit = "W/m2";
                    this.name = "USWRF";
                    break;
                case 212:
                    this.number = 212;
                    this.description = "upward long wave rad. flux";
                    this.unit = "W/m2";
                    this.name = "ULWRF";
                    break;
                case 213:
                    this.number = 213;
                    this.description = "Amount of non-convective cloud";
                    this.unit = "%";
                    this.name = "CDLYR";
                    break;
                case 214:
                    this.number = 214;
                    this.description = "Convective Precipitation rate";
                    this.unit = "kg/m2/s";
                    this.name = "CPRAT";
                    break;
                case 215:
                    this.number = 215;
                    this.description = "Temperature tendency by all physics";
                    this.unit = "K/s";
                    this.name = "TTDIA";
                    break;
                case 216:
                    this.number = 216;
                    this.description = "Temperature tendency by all radiation";
                    this.unit = "K/s";
                    this.name = "TTRAD";
                    break;
                case 217:
                    this.number = 217;
                    this.description = "Temperature tendency by non-radiation physics";
                    this.unit = "K/s";
                    this.name = "TTPHY";
                    break;
                // The precipitation index is a "fraction" from 0.0 to 1.00, as its description
                // states.
                case 218:
                    this.number = 218;
                    this.description = "Precipitation index(0.0-1.00) (see note)";
                    this.unit = "fraction";
                    this.name = "PREIX";
                    break;
                case 219:
                    this.number = 219;
                    this.description = "Std. dev. of IR T over 1x1 deg area";
                    this.unit = "K";
                    this.name = "TSD1D";
                    break;
                // The natural log of surface pressure is in "ln(kPa)", written without the space
                // of setMass code 206's "ln (kPa)".
                case 220:
                    this.number = 220;
                    this.description = "Natural log of surface pressure";
                    this.unit = "ln(kPa)";
                    this.name = "NLGSP";
                    break;
                case 221:
                    this.number = 221;
                    this.description = "Planetary boundary layer height";
                    this.unit = "m";
                    this.name = "HPBL";
                    break;
                case 222:
                    this.number = 222;
                    this.description = "5-wave geopotential height";
                    this.unit = "gpm";
                    this.name = "5WAVH";
                    break;
                case 223:
                    this.number = 223;
                    this.description = "Plant canopy surface water";
                    this.unit = "kg/m2";
                    this.name = "CNWAT";
                    break;
                // Soil and vegetation types store integer class codes; the unit string gives their
                // range.
                case 224:
                    this.number = 224;
                    this.description = "Soil type (as in Zobler)";
                    this.unit = "Integer (0-9)";
                    this.name = "SOTYP";
                    break;
                case 225:
                    this.number = 225;
                    this.description = "Vegitation type (as in SiB)";
                    this.unit = "Integer (0-13)";
                    this.name = "VGTYP";
                    break;
                case 226:
                    this.number = 226;
                    this.description = "Blackadar's mixing length scale";
                    this.unit = "m";
                    this.name = "BMIXL";
                    break;
                case 227:
                    this.number = 227;
                    this.description = "Asymptotic mixing length scale";
                    this.unit = "m";
                    this.name = "AMIXL";
                    break;
                case 228:
                    this.number = 228;
                    this.description = "Potential evaporation";
                    this.unit = "kg/m2";
                    this.name = "PEVAP";
                    break;
                case 229:
                    this.number = 229;
                    this.description = "Snow phase-change heat flux";
                    this.unit = "W/m2";
                    this.name = "SNOHF";
                    break;
                case 230:
                    this.number = 230;
                    this.description = "5-wave geopotential height anomaly";
                    this.unit = "gpm";
                    this.name = "5WAVA";
                    break;
                case 231:
                    this.number = 231;
                    this.description = "Convective cloud mass flux";
                    this.unit = "Pa/s";
                    this.name = "MFLUX";
                    break;
                case 232:
                    this.number = 232;
                    this.description = "Downward total radiation flux";
                    this.unit = "W/m2";
                    this.name = "DTRF";
                    break;
                case 233:
                    this.number = 233;
                    this.description = "Upward total radiation flux";
                    this.unit = "W/m2";
                    this.name = "UTRF";
                    break;
                // The runoff amounts at codes 234 and 235 are in "kg/m2", like the water runoff at
                // code 90.
                case 234:
                    this.number = 234;
                    this.description = "Baseflow-groundwater runoff";
                    this.unit = "kg/m2";
                    this.name = "BGRUN";
                    break;
                case 235:
                    this.number = 235;
                    this.description = "Storm surface runoff";
                    this.unit = "kg/m2";
                    this.name = "SSRUN";
                    break;
                // SIPD is "Numeric" here, while setPhysicalAtmosphericProperties gives SIPD a
                // table-reference unit.
                case 236:
                    this.number = 236;
                    this.description = "Supercooled Large Droplet (SLD) Icing Potential Diagnostic";
                    this.unit = "Numeric";
                    this.name = "SIPD";
                    break;
                case 237:
                    this.number = 237;
                    this.description = "Total ozone";
                    this.unit = "kg/m2";
                    this.name = "03TOT";
                    break;
                // The snow cover unit "percent" is spelled out here, where setMoisture and other
                // entries use "%".
                case 238:
                    this.number = 238;
                    this.description = "Snow cover";
                    this.unit = "percent";
                    this.name = "SNOWC";
                    break;
                case 239:
                    this.number = 239;
                    this.description = "Snow temperature";
                    this.unit = "K";
                    this.name = "SNO T";
                    break;
                // Code 241 follows 239; code 240 has no case.
                case 241:
                    // Codes 241 to 251 are heating, moistening and acceleration rates. Heating
                    // rates in "K/s" times 86400 give kelvin per day.
                    this.number = 241;
                    this.description = "Large scale condensate heat rate";
                    this.unit = "K/s";
                    this.name = "LRGHR";
                    break;
                case 242:
                    this.number = 242;
                    this.description = "Deep convective heating rate";
                    this.unit = "K/s";
                    this.name = "CNVHR";
                    break;
                case 243:
                    this.number = 243;
                    this.description = "Deep convective moistening rate";
                    this.unit = "kg/kg/s";
                    this.name = "CNVMR";
                    break;
                case 244:
                    this.number = 244;
                    this.description = "Shallow convective heating rate";
                    this.unit = "K/s";
                    this.name = "SHAHR";
                    break;
                case 245:
                    this.number = 245;
                    this.description = "Shallow convective moistening rate";
                    this.unit = "kg/kg/s";
                    this.name = "SHAMR";
                    break;
                case 246:
                    this.number = 246;
                    this.description = "Vertical diffusion heating rate";
                    this.unit = "K/s";
                    this.name = "VDFHR";
                    break;
                case 247:
                    this.number = 247;
                    this.description = "Vertical diffusion zonal acceleration";
                    this.unit = "m/s2";
                    this.name = "VDFUA";
                    break;
                case 248:
                    this.number = 248;
                    this.description = "Vertical diffusion meridional acceleration";
                    this.unit = "m/s2";
                    this.name = "VDFVA";
                    break;
                case 249:
                    this.number = 249;
                    this.description = "Vertical diffusion moistening rate";
                    this.unit = "kg/kg/s";
                    this.name = "VDFMR";
                    break;
                case 250:
                    this.number = 250;
                    this.description = "Solar radiative heating rate";
                    this.unit = "K/s";
                    this.name = "SWHR";
                    break;
                case 251:
                    this.number = 251;
                    this.description = "Long wave radiative heating rate";
                    this.unit = "K/s";
                    this.name = "LWHR";
                    break;
                // The drag coefficient, "non-dim", shares the name CD with setMomentum codes 29
                // and 196.
                case 252:
                    this.number = 252;
                    this.description = "Drag coefficient";
                    this.unit = "non-dim";
                    this.name = "CD";
                    break;
                case 253:
                    this.number = 253;
                    this.description = "Friction velocity";
                    this.unit = "m/s";
                    this.name = "FRICV";
                    break;
                // Code 254 is the highest code. Parameter(255), or any larger value, leaves 0 and
                // null.
                case 254:
                    this.number = 254;
                    // The Richardson number is stored as "non-dim", one of several unitless
                    // spellings across the tables.
                    this.description = "Richardson number";
                    this.unit = "non-dim";
                    this.name = "RI";
                    break;
            }
        }
    }
}
