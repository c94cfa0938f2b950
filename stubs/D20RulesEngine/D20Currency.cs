// A plain stand-in for the D20RulesEngine money type, written for this project.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace D20RulesEngine
{
	/// <summary>
	/// Money in cp, sp, gp, pp and astral diamonds (ad): 1 sp = 10 cp, 1 gp = 10 sp, 1 pp = 100 gp,
	/// 1 ad = 100 pp. Text: the non-zero coins, biggest first ("1 pp 12 gp 5 sp"), "0 gp" for none.
	/// Compared by total value; equal when each coin count is.
	/// </summary>
	public class D20Currency : INotifyPropertyChanged, IComparable
	{
		static readonly string[] units = { "cp", "sp", "gp", "pp", "ad" };
		static readonly string[] names = { "Copper", "Silver", "Gold", "Platinum", "Astral" };
		static readonly long[] worth = { 1, 10, 100, 10000, 1000000 }; // in cp
		static readonly Regex amount = new Regex(@"^\s*([+-]?[0-9][0-9,]*)\s*([A-Za-z]*)\s*");

		int[] coins = new int[5];

		public event PropertyChangedEventHandler PropertyChanged;

		public D20Currency()
		{
		}

		public D20Currency(D20Currency other)
		{
			coins = (int[])other.coins.Clone();
		}

		public static D20Currency Zero => new D20Currency();

		public int Copper { get => coins[0]; set => Set(0, value); }
		public int Silver { get => coins[1]; set => Set(1, value); }
		public int Gold { get => coins[2]; set => Set(2, value); }
		public int Platinum { get => coins[3]; set => Set(3, value); }
		public int Astral { get => coins[4]; set => Set(4, value); }

		long Total => coins.Select((c, i) => c * worth[i]).Sum();

		void Set(int i, int value)
		{
			if (coins[i] == value)
				return;
			coins[i] = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(names[i]));
		}

		void SetAll(int[] values)
		{
			for (int i = 0; i < 5; i++)
				Set(i, values[i]);
		}

		internal void Assign(D20Currency other) => SetAll(other.coins);

		public void Add(D20Currency other) => SetAll(coins.Select((c, i) => c + other.coins[i]).ToArray());

		public void Subtract(D20Currency other) => SetAll(coins.Select((c, i) => c - other.coins[i]).ToArray());

		public void Multiply(int factor) => SetAll(coins.Select(c => c * factor).ToArray());

		/// <summary>
		/// Leaves no coin count negative, keeping the total: debts are first carried down into smaller
		/// coins, then as few larger coins as needed are broken to cover them (1 pp and -5 gp become
		/// 95 gp). A negative total is left as it is.
		/// </summary>
		public void CashIn()
		{
			if (Total < 0)
				return;
			var c = (int[])coins.Clone();
			for (int i = 4; i > 0; i--)
			{
				if (c[i] < 0)
				{
					c[i - 1] += (int)(c[i] * (worth[i] / worth[i - 1]));
					c[i] = 0;
				}
			}
			for (int i = 0; i < 4; i++)
			{
				int ratio = (int)(worth[i + 1] / worth[i]);
				if (c[i] < 0)
				{
					int broken = (-c[i] + ratio - 1) / ratio;
					c[i + 1] -= broken;
					c[i] += broken * ratio;
				}
			}
			SetAll(c);
		}

		public int CompareTo(D20Currency other) => Total.CompareTo(other == null ? 0 : other.Total);

		int IComparable.CompareTo(object obj) => CompareTo(obj as D20Currency);

		public bool IsLess(D20Currency other) => CompareTo(other) < 0;

		public override bool Equals(object obj) => obj is D20Currency other && other.coins.SequenceEqual(coins);

		public override int GetHashCode() => coins.Aggregate(17, (h, c) => h * 31 + c);

		/// <summary>Reads "12 gp 5 sp" (a number with no unit is gp); null or empty is zero.</summary>
		public void FromString(string text)
		{
			var c = new int[5];
			for (text = text ?? ""; text.Trim() != ""; )
			{
				var m = amount.Match(text);
				int i = Array.IndexOf(units, m.Groups[2].Value == "" ? "gp" : m.Groups[2].Value.ToLowerInvariant());
				if (!m.Success || i < 0)
					throw new FormatException("Not an amount of money: " + text);
				c[i] += int.Parse(m.Groups[1].Value.Replace(",", ""), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
				text = text.Substring(m.Length);
			}
			SetAll(c);
		}

		public override string ToString()
		{
			var parts = Enumerable.Range(0, 5).Reverse().Where(i => coins[i] != 0).Select(i => coins[i].ToString(CultureInfo.InvariantCulture) + " " + units[i]);
			return parts.Any() ? string.Join(" ", parts) : "0 gp";
		}
	}
}
