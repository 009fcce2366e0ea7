using System;

namespace IngredConvert {
    /// <summary>
    /// A fraction in lowest terms, such as 1/3.
    /// </summary>
    class Fraction {
        private readonly long numerator;
        public long Denominator { get; }

        private Fraction(long numerator, long denominator) {
            this.numerator = numerator;
            Denominator = denominator;
        }

        /// <summary>
        /// Returns the simplest fraction equal to value within floating-point rounding. The
        /// convergents of its continued fraction are taken until one is close enough; each is
        /// already in lowest terms. Example: 0.3 gives 3/10.
        /// </summary>
        public static Fraction ToFraction(double value) {
            long h0 = 0, h1 = 1, k0 = 1, k1 = 0;
            double x = value;
            while (true) {
                long a = (long)Math.Floor(x);
                long h = a * h1 + h0, k = a * k1 + k0;
                h0 = h1;
                h1 = h;
                k0 = k1;
                k1 = k;
                if (x == a || Math.Abs(value - (double)h / k) <= Math.Abs(value) * 1e-9) break;
                x = 1 / (x - a);
            }
            return new Fraction(h1, k1);
        }

        public override string ToString() {
            return numerator + "/" + Denominator;
        }
    }
}
