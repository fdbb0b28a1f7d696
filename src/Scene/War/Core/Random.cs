/*
 * Seeded pseudo-random generator for battle logic; a zero seed is replaced by the clock's ticks,
 * so only a nonzero seed repeats a sequence.
 */
using System;

namespace Scene.War.Core {
	public class Random {
		private int seed;

		public Random(int seed) {
			if (seed == 0) {
				this.seed = (int)DateTime.Now.Ticks;
			} else {
				this.seed = seed;
			}
		}

		public int Next() {
			// A wrapping multiply-add step, after which the high bits are xored into the low bits.
			seed = 214013 * seed + 2531011;
			return seed ^ (seed >> 15);
		}

		public int NextMax(int maxValue) {
			return NextMinMax (0, maxValue);
		}

		public int NextMinMax(int minValue, int maxValue) {
			return minValue + Next() % (maxValue - minValue);
		}

		public void NextBytes(byte[] buffer) {
			if (buffer == null) {
				return;
			}

			for (int index = 0; index < buffer.Length; index++) {
				buffer [index] = (byte)Next ();
			}
		}
	}
}
