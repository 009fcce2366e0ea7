/*
 * Parses a leading quantity-and-unit phrase from an ingredient string, scales it up or down, and
 * writes the result in kitchen measures. IngredientConverter.Convert resets its state, runs
 * parse() to turn every measurement into one total in teaspoons, ounces or a free-form unit, then
 * multiplies or divides that total. Volume totals go to both a thirds-of-a-cup and a
 * quarters-of-a-cup converter, and the one needing fewer distinct measures wins; weights go to
 * poundsConverter, everything else to miscConverter. Each converter splits its quantity into whole
 * units in its constructor, and its ToString joins the pieces into text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace IngredConvert {
    /// <summary>
    /// Splits a quantity into whole steps of 1/gran of a unit plus a leftover; subclasses break
    /// qtyWhole into named measures and format them.
    /// </summary>
    abstract class converterBase {
        /// <summary>
        /// origQty and qtyWhole are counted in steps of 1/gran, while remainder is back in the
        /// caller's unit.
        /// </summary>
        protected double origQty = 0;
        protected int qtyWhole = 0;
        protected double remainder = 0;

        /// <summary>
        /// Steps per unit; 8 makes the converters work in eighths of a teaspoon or ounce.
        /// </summary>
        protected virtual int gran => 1;

        /// <summary>
        /// init() is a virtual call, so an override runs before the derived constructor's own body.
        /// </summary>
        public converterBase(double qty) {
            init();
            origQty = qty * gran;
            qtyWhole = (int)origQty;
            remainder = (origQty - qtyWhole) / gran;

            // A leftover is kept only when it is at least origQty/15. With gran 8 and 1.3 tsp,
            // origQty is 10.4 and remainder 0.05, and 10.4/15 ≈ 0.69 > 0.05, so it is dropped.
            // With 0.01 tsp, origQty 0.08 gives 0.0053 < 0.01, so it is kept.
            if (origQty / 15 > remainder) {
                remainder = 0;
                origQty = qtyWhole;
            }
        }

        protected abstract void init();
        /// <summary>
        /// Returns how many whole m fit into remaining and leaves the leftover in remaining, so
        /// calls with shrinking m peel off the largest measures first.
        /// </summary>
        protected static int div(ref int remaining, int m) {
            int c = remaining / m;
            remaining = remaining % m;
            return c;
        }

        protected abstract string toString();
        /// <summary>
        /// Appends a leftover of at least 0.001 unless the subclass formats it itself, and shows
        /// "0" when nothing whole was left, e.g. "0 (remainder 0.01 tsp)".
        /// </summary>
        public override string ToString() {
            string s = toString().Trim();
            if (!remaindersHandled() && remainder >= 0.001) {
                if (s == "") s = "0";
                s += string.Format(" (remainder {0:0.###} {1})", remainder, minWholeUnit());
            }

            return s;
        }

        protected abstract string minWholeUnit();

        /// <summary>
        /// Subclasses return true when their toString already shows the fractional part.
        /// </summary>
        protected virtual bool remaindersHandled() {
            return false;
        }
    }

    /// <summary>
    /// Volume in eighths of a teaspoon, split into cups, a partial cup chosen by the subclass,
    /// tablespoons and teaspoon fractions.
    /// </summary>
    abstract class cupsConverter : converterBase {
        public int tsp8 { get; protected set; }
        public int tsp4 { get; protected set; }
        public int tsp2 { get; protected set; }
        public int tsp { get; protected set; }
        public int tbsp { get; protected set; }
        public int c { get; protected set; }
        public int tbsp2 { get; protected set; }

        protected override int gran => 8;

        protected override void init() {
            tbsp2 = tbsp = tsp = tsp2 = tsp4 = tsp8 = c = 0;
        }

        /// <summary>
        /// The order matters: whole cups first, then the subclass's partial cup, then spoons from
        /// what is left, and the half-tablespoon swap last because it reads the spoon counts.
        /// </summary>
        public cupsConverter(double tsp) : base(tsp) {
            tsp8 = qtyWhole;
            convertCups();
            convertPartialCups();
            convertSpoons();
            convertCupsTbsp2();
        }

        protected abstract void convertPartialCups();
        protected abstract int getScoops();
        protected abstract int getCupSpoonCount();

        /// <summary>
        /// 384 eighths = 48 tsp = 1 cup.
        /// </summary>
        private void convertCups() {
            int rem = tsp8;
            c = div(ref rem, 384);
            tsp8 = rem;
        }

        /// <summary>
        /// 24 eighths = 1 tbsp, 8 = 1 tsp, 4 = 1/2 tsp, 2 = 1/4 tsp. Each fraction field ends as 0
        /// or 1, and tsp8 keeps a last single eighth.
        /// </summary>
        private void convertSpoons() {
            int rem = tsp8;
            tbsp = div(ref rem, 24);
            tsp = div(ref rem, 8);
            tsp2 = div(ref rem, 4);
            tsp4 = div(ref rem, 2);
            tsp8 = rem;
        }

        /// <summary>
        /// Exactly 1 1/2 tsp with nothing smaller equals half a tablespoon, so that pair becomes
        /// one 1/2 TBSP measure. 12 eighths gives tsp 1 and tsp2 1, which prints "1/2 TBSP".
        /// </summary>
        private void convertCupsTbsp2() {
            if (tsp == 1 && tsp2 == 1 && tsp4 == 0 && tsp8 == 0) {
                tsp = 0;
                tsp2 = 0;
                tbsp2 = 1;
            } else tbsp2 = 0;
        }

        /// <summary>
        /// Number of measure fillings in total.
        /// </summary>
        public int Scoops =>
            tsp8 + tsp4 + tsp2 + tsp + tbsp2 + tbsp + c + getScoops();

        /// <summary>
        /// Number of different measures used; Convert compares this between the two cup converters.
        /// </summary>
        public int CupSpoonCount =>
            (tsp8 > 0 ? 1 : 0) +
            (tsp4 > 0 ? 1 : 0) +
            (tsp2 > 0 ? 1 : 0) +
            (tsp > 0 ? 1 : 0) +
            (tbsp2 > 0 ? 1 : 0) +
            (tbsp > 0 ? 1 : 0) +
            (c > 0 ? 1 : 0) +
             getCupSpoonCount();

        protected abstract string toStringPartialCups();

        protected override string toString() {
            string cupsStr = toStringPartialCups();

            // With a partial cup this gives e.g. "1-1/4c ", without one "2 c ".
            string cStr = string.IsNullOrEmpty(cupsStr) ? (c > 0 ? c + " c " : "") : (c > 0 ? c + "-" : "") + cupsStr + "c ";
            string tbspStr = tbsp2 != 0 ? (tbsp > 0 ? tbsp + "-" : "") + "1/2 TBSP " : tbsp > 0 ? tbsp + " TBSP " : "";

            // tsp8, tsp4 and tsp2 are each 0 or 1 here, so the sum is 1 to 7 eighths when not
            // zero.
            int tspEigths = tsp8 + (tsp4 * 2) + (tsp2 * 4);
            string fracStr = "";
            if (tspEigths != 0) {
                int top = tspEigths;
                int bottom = 8;
                // Halves while even to reduce the fraction: 6/8 becomes 3/4. The check for a
                // non-zero value above keeps this loop from spinning on 0.
                while (top % 2 == 0) {
                    top /= 2;
                    bottom /= 2;
                }

                fracStr = top + "/" + bottom;
            }

            string tspStr = string.IsNullOrEmpty(fracStr) ? (tsp > 0 ? tsp + " tsp" : "") : (tsp > 0 ? tsp + "-" : "") + fracStr + " tsp";
            return cStr + tbspStr + tspStr;
        }

        protected override string minWholeUnit() {
            return "tsp";
        }
    }

    /// <summary>
    /// Adds a partial cup of 1/4, 1/2 or 3/4.
    /// </summary>
    class cups4Converter : cupsConverter {
        public int c4 { get; protected set; }
        public int c2 { get; protected set; }
        public int c34 { get; protected set; }

        protected override void init() {
            c34 = c2 = c4 = 0;
        }
        public cups4Converter(double tsp) : base(tsp) { }

        protected override void convertPartialCups() {
            int rem = tsp8;
            c4 = div(ref rem, 96);
            // The quarter count is 0 to 3 after whole cups are removed, and 2 or 3 quarters become
            // one 1/2 or 3/4 cup measure.
            if (c4 == 2) {
                c4 = 0;
                c2 = 1;
            }
            if (c4 == 3) {
                c4 = 0;
                c34 = 1;
            }

            tsp8 = rem;
        }

        protected override int getScoops() {
            return c4 + c2 + c34;
        }

        protected override int getCupSpoonCount() {
            return c4 + c2 + c34;
        }

        protected override string toStringPartialCups() {
            if (c4 > 0) return "1/4";
            if (c2 > 0) return "1/2";
            if (c34 > 0) return "3/4";
            return "";
        }
    }

    /// <summary>
    /// Adds a partial cup of 1/3 or 2/3.
    /// </summary>
    class cups3Converter : cupsConverter {
        public int c3 { get; protected set; }
        public int c23 { get; protected set; }

        protected override void init() {
            c23 = 0;
        }
        public cups3Converter(double tsp) : base(tsp) { }

        protected override void convertPartialCups() {
            int rem = tsp8;
            // 128 eighths = 16 tsp = 1/3 cup, and two thirds become one 2/3 measure.
            c3 = div(ref rem, 128);
            if (c3 == 2) {
                c3 = 0;
                c23 = 1;
            }

            tsp8 = rem;
        }

        protected override int getScoops() {
            return c3 + c23;
        }

        protected override int getCupSpoonCount() {
            return c3 + c23;
        }

        protected override string toStringPartialCups() {
            if (c3 > 0) return "1/3";
            if (c23 > 0) return "2/3";
            return "";
        }
    }

    /// <summary>
    /// Weight in eighths of an ounce, split into pounds, ounces and one ounce fraction, with 4, 8
    /// or 12 whole ounces shown as part of a pound.
    /// </summary>
    class poundsConverter : converterBase {
        public int oz8 { get; protected set; }
        public int oz4 { get; protected set; }
        public int oz38 { get; protected set; }
        public int oz2 { get; protected set; }
        public int oz58 { get; protected set; }
        public int oz34 { get; protected set; }
        public int oz78 { get; protected set; }
        public int oz { get; protected set; }
        public int lb { get; protected set; }
        public int lb4 { get; protected set; }
        public int lb2 { get; protected set; }
        public int lb34 { get; protected set; }

        protected override int gran => 8;

        protected override void init() {
            lb34 = lb2 = lb4 = lb = oz = oz78 = oz34 = oz58 = oz2 = oz38 = oz4 = oz8 = 0;
        }
        public poundsConverter(double oz) : base(oz) {
            oz8 = qtyWhole;
            convertWeight();
            convertPartialLbs();
        }

        /// <summary>
        /// 128 eighths = 16 oz = 1 lb, and 8 eighths = 1 oz. After that at most 7 eighths are left.
        /// </summary>
        private void convertWeight() {
            int rem = oz8;
            lb = div(ref rem, 128);
            oz = div(ref rem, 8);
            // Because the leftover is under 8, dividing by 7 down to 2 sets at most one field,
            // which names the leftover itself. A leftover of 5 sets only oz58 and leaves 0; a
            // leftover of 1 falls through to oz8.
            oz78 = div(ref rem, 7);
            oz34 = div(ref rem, 6);
            oz58 = div(ref rem, 5);
            oz2 = div(ref rem, 4);
            oz38 = div(ref rem, 3);
            oz4 = div(ref rem, 2);
            oz8 = rem;
        }

        /// <summary>
        /// Applies only when no ounce fraction is present. 20 oz gives lb 1 and oz 4, which prints
        /// "1 1/4 lb".
        /// </summary>
        private void convertPartialLbs() {
            if (oz8 + oz4 + oz38 + oz2 + oz58 + oz34 + oz78 > 0) return;

            if (oz == 4) {
                oz = 0;
                lb4 = 1;
            }
            if (oz == 8) {
                oz = 0;
                lb2 = 1;
            }
            if (oz == 12) {
                oz = 0;
                lb34 = 1;
            }
        }

        protected override string toString() {
            string partLbStr = "";
            if (lb4 > 0) partLbStr = "1/4";
            if (lb2 > 0) partLbStr = "1/2";
            if (lb34 > 0) partLbStr = "3/4";
            // A pound fraction follows a space, as in "1 1/2 lb ", not a dash as cups use.
            string lbStr = string.IsNullOrEmpty(partLbStr) ? (lb > 0 ? lb + " lb " : "") : (lb > 0 ? lb + " " : "") + partLbStr + " lb ";

            // partLbStr is reused for the ounce fraction; at most one of these fields is set.
            partLbStr = "";
            if (oz78 > 0) partLbStr = "7/8";
            if (oz34 > 0) partLbStr = "3/4";
            if (oz58 > 0) partLbStr = "5/8";
            if (oz2 > 0) partLbStr = "1/2";
            if (oz38 > 0) partLbStr = "3/8";
            if (oz4 > 0) partLbStr = "1/4";
            if (oz8 > 0) partLbStr = "1/8";

            string ozStr = string.IsNullOrEmpty(partLbStr) ? (oz > 0 ? oz + " oz " : "") : (oz > 0 ? oz + " " : "") + partLbStr + " oz";

            return lbStr + ozStr;
        }

        protected override string minWholeUnit() {
            return "oz";
        }
    }

    /// <summary>
    /// Any other unit: a whole count plus a fraction or decimal, with Units set by the caller after
    /// construction.
    /// </summary>
    class miscConverter : converterBase {
        public string Units { get; set; }

        protected override void init() { }

        public miscConverter(double qty) : base(qty) { }

        protected override string toString() {
            // Also reached when the base constructor dropped a small leftover, e.g. 20.5 shows as
            // "20" because 20.5/15 > 0.5.
            if (remainder == 0) return qtyWhole + " " + Units;

            var f = Fraction.ToFraction(remainder);
            // Fractions with denominators over 10, except sixteenths, fall back to a decimal with
            // up to three places.
            if (f.Denominator > 10 && f.Denominator != 16) {
                return string.Format("{0:0.###} " + Units, origQty);
            }
            return (qtyWhole > 0 ? qtyWhole + " " : "") + f.ToString() + " " + Units;
        }

        /// <summary>
        /// The leftover is shown in toString, so the base class adds no remainder note.
        /// </summary>
        protected override bool remaindersHandled() {
            return true;
        }

        protected override string minWholeUnit() {
            return Units;
        }
    }

    /// <summary>
    /// Reusable converter; Convert resets all per-call fields, so one instance can serve many
    /// inputs.
    /// </summary>
    public class IngredientConverter {
        #region Regex
        /// <summary>
        /// Matches one or more number-and-unit pairs at the start only, so trailing ingredient text
        /// is ignored. The integer option is tried first and the match backtracks to the decimal or
        /// fraction option when no unit follows, as with "1.5 c" or "1 1/2 cup".
        /// </summary>
        private Regex regex = new Regex(@"
^(?<measurement>          # begin group
  [\s,]*                  # group separators and optional beginning space
  (
    (?<integer>\d+)\.?|   # integer
    (?<decimal>\d*\.\d+)| # decimal
    (
      (
        (?<fracint>\d+)   # integer preceding fraction
        [-\s\.]+          # ex: 1-1/2, 1 1/2 (decimal point for consistency with integer above)
      )?
      (?<numtor>\d+)      # numerator
      /
      (?<dentor>[1-9]\d*) # denominator. 0 not allowed
    )
  )
  \s*
  (?<unit>[a-zA-Z]+|\#)    # hash sign sometimes used for pounds
)+                         # whole group
", RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnorePatternWhitespace);
        #endregion

        /// <summary>
        /// Input of the current call; origMatch is the matched measurement text.
        /// </summary>
        private string origValue;
        private string origMatch;

        public string Match => origMatch;

        private enum UnitType {
            None,
            Weight,
            Volume,
            Misc,
        }

        private UnitType unitType = UnitType.None;
        private string unit = "";
        private double oldQty = 0;

        /// <summary>
        /// Lower-case aliases checked in parse(). Cup, tablespoon and teaspoon aliases are merged
        /// into volumeAbbrev, pound and ounce aliases into weightAbbrev.
        /// </summary>
        private List<string> cupsAbbrev = new List<string> { "c", "cup", "cups", };
        private List<string> tbspAbbrev = new List<string> { "tb", "tbl", "tbsp", "tbsps", "table", "tables", "tablesp", "tablespoon", "tablespoons", };
        private List<string> tspAbbrev = new List<string> { "tsp", "t", "tspoon", "tspoons", "teaspoon", "teaspoons", };
        private List<string> volumeAbbrev = new List<string>();
        private List<string> poundsAbbrev = new List<string> { "pound", "pounds", "lb", "lbs", "#", };
        private List<string> ozAbbrev = new List<string> { "ounce", "ounces", "oz", };
        private List<string> weightAbbrev = new List<string>();

        public IngredientConverter() {
            foreach (var u in cupsAbbrev)
                volumeAbbrev.Add(u);
            foreach (var u in tbspAbbrev)
                volumeAbbrev.Add(u);
            foreach (var u in tspAbbrev)
                volumeAbbrev.Add(u);

            foreach (var u in poundsAbbrev)
                weightAbbrev.Add(u);
            foreach (var u in ozAbbrev)
                weightAbbrev.Add(u);
        }

        public string Convert(testUnit t) {
            return Convert(t.input, t.calc, t.mod);
        }

        public enum Calc {
            Mult,
            Div,
        }

        public string Convert(string input, Calc calc, double mod) {
            // Clears what the last call left, since parse() adds into oldQty and compares against
            // unit and unitType.
            unitType = UnitType.None;
            unit = "";
            oldQty = 0;
            origMatch = null;

            origValue = input;
            // An input with no measurement, or mixing unit kinds, gives an empty string.
            if (!parse()) return "";

            // oldQty is in teaspoons, ounces or the free-form unit, so scaling needs no unit
            // handling.
            double newQty = (calc == Calc.Mult) ? oldQty * mod : oldQty / mod;

            if (unitType == UnitType.Volume) {
                var c3 = new cups3Converter(newQty);
                var c4 = new cups4Converter(newQty);
                // On a tie thirds win. "1 cup 2 tbsp" times 2 is 108 tsp: quarters give "2-1/4c"
                // and thirds give "2 c 4 TBSP", two measures each, so the thirds text is returned.
                if (c3.CupSpoonCount <= c4.CupSpoonCount) {
                    return c3.ToString();
                } else return c4.ToString();
            } else if (unitType == UnitType.Weight) {
                return new poundsConverter(newQty).ToString();
            } else {
                var m = new miscConverter(newQty);
                // Units must be set before ToString, since toString and minWholeUnit read it.
                m.Units = unit;
                return m.ToString();
            }
        }

        /// <summary>
        /// Returns false when no measurement leads the input or when the parts disagree in kind or,
        /// for free-form units, in unit.
        /// </summary>
        private bool parse() {
            var m = regex.Match(origValue);
            if (!m.Success) return false;

            origMatch = m.Groups[0].ToString().Trim();
            foreach (System.Text.RegularExpressions.Capture meas in m.Groups["measurement"].Captures) {
                // Matching each captured measurement on its own makes the named groups hold only
                // that measurement's parts instead of those of every repetition.
                m = regex.Match(meas.ToString());
                string integer = m.Groups["integer"].GroupCapture(0);
                string dec = m.Groups["decimal"].GroupCapture(0);
                string fracint = m.Groups["fracint"].GroupCapture(0);
                string num = m.Groups["numtor"].GroupCapture(0);
                string den = m.Groups["dentor"].GroupCapture(0);
                string u = m.Groups["unit"].Captures[0].ToString();

                double qty;
                // A mixed number adds its whole part to the fraction: "1-1/2" gives 0.5 + 1 = 1.5.
                if (!string.IsNullOrEmpty(integer)) qty = int.Parse(integer);
                else if (!string.IsNullOrEmpty(dec)) qty = double.Parse(dec);
                else if (!string.IsNullOrEmpty(num)) {
                    qty = double.Parse(num) / double.Parse(den);
                    if (!string.IsNullOrEmpty(fracint)) qty += int.Parse(fracint);
                } else throw new Exception("Isn't it a comforting feeling to get the \"this error should never occur\" error? Sorry.");

                // Only a capital "T" means tablespoon; after lower-casing, "t" is a teaspoon
                // alias.
                if (u == "T") u = "tbsp";
                string ul = u.ToLower();
                UnitType unitType;
                if (volumeAbbrev.Contains(ul)) unitType = UnitType.Volume;
                else if (weightAbbrev.Contains(ul)) unitType = UnitType.Weight;
                else unitType = UnitType.Misc;

                // The local unitType is this measurement's kind; this.unitType holds the kind of
                // the earlier ones.
                if (this.unitType != UnitType.None) {
                    if (this.unitType != unitType || (this.unitType == UnitType.Misc && unit != ul))
                        return false;
                }

                unit = ul;
                this.unitType = unitType;

                // Converts to teaspoons (cup ×48, tbsp ×3) or ounces (lb ×16), the units the
                // converters take; free-form quantities stay as they are.
                switch (this.unitType) {
                    case UnitType.Volume:
                        if (cupsAbbrev.Contains(unit)) qty *= 48;
                        else if (tbspAbbrev.Contains(unit)) qty *= 3;
                        else if (!tspAbbrev.Contains(unit)) throw new System.Exception("Volume unit not handled correctly by program. My fault, not yours. Sorry.");
                        break;
                    case UnitType.Weight:
                        if (poundsAbbrev.Contains(unit)) qty *= 16;
                        else if (!ozAbbrev.Contains(unit)) throw new System.Exception("Weight unit not handled correctly. My fault, not yours. Sorry.");
                        break;
                }
                // Parts are summed, so "1 lb 4 oz" gives 20 oz.
                oldQty += qty;
            }
            return true;
        }
    }

    /// <summary>
    /// One conversion request for IngredientConverter.Convert(testUnit).
    /// </summary>
    public class testUnit {
        public string input { get; set; }
        public IngredientConverter.Calc calc { get; set; }
        public double mod { get; set; }
    }

    static class RegexExt {
        /// <summary>
        /// Returns the given capture of a group, or "" when the group captured fewer times, so
        /// parse can test for absent parts with IsNullOrEmpty.
        /// </summary>
        public static string GroupCapture(this Group g, int captureIndex) {
            captureIndex = Math.Abs(captureIndex);
            if (g.Captures.Count <= captureIndex) return "";
            return g.Captures[captureIndex].ToString();
        }
    }
}
