/*
 * Parses a tab-separated reward table into static XP, gem and coin values for finishing and
 * winning 5v5 rounds and for each of the ten FFA placings. Rows are matched only by position: line
 * i of the text is cast to CSVRows, so the file's row order must match the enum's declaration
 * order. Column 1 of each row holds the value. ReadFromString must run before any field is read,
 * and each call recreates the three position arrays.
 */
using UnityEngine;
using System;

/// <summary>
/// Should have individualised methods for different things that use this (reading rows in this private enum to get the Ints for your data).
/// I'm using a private enum as you could just go through a CSV and know the rows you need
/// rather than what the spreadsheet is mapped out to be.  This way means anyone who edits
/// the spreadsheet should now know they need edits here (hopefully).
/// </summary>
public class RewardsPerRoundStats
{
	/// <summary>
	/// Keep in line with CSV file.
	/// </summary>
	private enum CSVRows
	{
		/// <summary>
		/// This member is 0, so the first line of text, with no header skipped, is read as this
		/// row. Inserting a member shifts every later row.
		/// </summary>
		XP_FOR_FINISHING_5V5,
		XP_FOR_WINNING_5V5,
		XP_FOR_FINISHING_FFA,
		/// <summary>
		/// Position members map to array index position minus 1; for example, POSITION_1 fills
		/// xpForFFAPositions[0].
		/// </summary>
		XP_FOR_FFA_POSITION_1,
		XP_FOR_FFA_POSITION_2,
		XP_FOR_FFA_POSITION_3,
		XP_FOR_FFA_POSITION_4,
		XP_FOR_FFA_POSITION_5,
		XP_FOR_FFA_POSITION_6,
		XP_FOR_FFA_POSITION_7,
		XP_FOR_FFA_POSITION_8,
		XP_FOR_FFA_POSITION_9,
		XP_FOR_FFA_POSITION_10,
		/// <summary>
		/// The gem block starts at row 13.
		/// </summary>
		GEMS_FOR_FINISHING_5V5,
		GEMS_FOR_WINNING_5V5,
		GEMS_FOR_FINISHING_FFA,
		GEMS_FOR_FFA_POSITION_1,
		GEMS_FOR_FFA_POSITION_2,
		GEMS_FOR_FFA_POSITION_3,
		GEMS_FOR_FFA_POSITION_4,
		GEMS_FOR_FFA_POSITION_5,
		GEMS_FOR_FFA_POSITION_6,
		GEMS_FOR_FFA_POSITION_7,
		GEMS_FOR_FFA_POSITION_8,
		GEMS_FOR_FFA_POSITION_9,
		GEMS_FOR_FFA_POSITION_10,
		/// <summary>
		/// The coin block starts at row 26, and COINS_FOR_FFA_POSITION_10 is the last row, 38.
		/// </summary>
		COINS_FOR_FINISHING_5V5,
		COINS_FOR_WINNING_5V5,
		COINS_FOR_FINISHING_FFA,
		COINS_FOR_FFA_POSITION_1,
		COINS_FOR_FFA_POSITION_2,
		COINS_FOR_FFA_POSITION_3,
		COINS_FOR_FFA_POSITION_4,
		COINS_FOR_FFA_POSITION_5,
		COINS_FOR_FFA_POSITION_6,
		COINS_FOR_FFA_POSITION_7,
		COINS_FOR_FFA_POSITION_8,
		COINS_FOR_FFA_POSITION_9,
		COINS_FOR_FFA_POSITION_10
	}

	/// <summary>
	/// Single-value rewards keep whatever an earlier call stored when their row is blank or absent
	/// from the text.
	/// </summary>
	public static int xpForFinishing5v5;
	public static int xpForWinning5v5;
	public static int xpForFinishingFFA;
	/// <summary>
	/// Ten entries, index 0 for first place; null until ReadFromString runs.
	/// </summary>
	public static int[] xpForFFAPositions;

	public static int gemsForFinishing5v5;
	public static int gemsForWinning5v5;
	public static int gemsForFinishingFFA;
	/// <summary>
	/// Same layout as xpForFFAPositions, filled from the gem block of rows.
	/// </summary>
	public static int[] gemsForFFAPositions;

	public static int coinsForFinishing5v5;
	public static int coinsForWinning5v5;
	public static int coinsForFinishingFFA;
	/// <summary>
	/// Same layout as xpForFFAPositions, filled from the coin block of rows.
	/// </summary>
	public static int[] coinsForFFAPositions;

	public static void ReadFromString( string a_string )
	{
		// Normalising CRLF first means splitting on '\n' leaves no trailing '\r' on the last
		// column's value.
		string unifiedData = a_string.Replace( "\r\n", "\n" ); // Unify these horrible line endings.  Probably completely unnecssary on Android
		string[] data = unifiedData.Split( '\n' );

		// Fresh arrays on each call mean placings missing from the text read as 0 rather than
		// keeping values from an earlier call.
		xpForFFAPositions = new int[10];
		gemsForFFAPositions = new int[10];
		coinsForFFAPositions = new int[10];

		// Lines past row 38 cast to CSVRows values that match no case, so the switch ignores them.
		for(int i = 0; i < data.Length; i++)
		{
			string csvLine = data[i];
			// Blank or whitespace-only lines are skipped, but i still advances, so a blank line
			// uses up its row's slot instead of moving later rows up.
			if(!string.IsNullOrEmpty( csvLine.Trim() ))
			{
				// For example, the text "Finish\t50\nWin\t100" sets xpForFinishing5v5 to 50 and
				// xpForWinning5v5 to 100.
				CSVRows currentRow = (CSVRows)i;
				
				// Only column 1 of the split row is read; other columns are ignored.
				string[] temp = csvLine.Split( '\t' );
				
				switch(currentRow)
				{
				case CSVRows.XP_FOR_FINISHING_5V5:
					// Each case hands the split row and column 1 to Helpers.ReadInt, with the
					// matching field as the out target.
					Helpers.ReadInt( temp, 1, out xpForFinishing5v5 );
					break;
				case CSVRows.XP_FOR_WINNING_5V5:
					Helpers.ReadInt( temp, 1, out xpForWinning5v5 );
					break;
				case CSVRows.XP_FOR_FINISHING_FFA:
					Helpers.ReadInt( temp, 1, out xpForFinishingFFA );
					break;
				case CSVRows.XP_FOR_FFA_POSITION_1:
					// The position cases write into array slots, so the arrays must exist before
					// this switch runs.
					Helpers.ReadInt( temp, 1, out xpForFFAPositions[0] );
					break;
				case CSVRows.XP_FOR_FFA_POSITION_2:
					Helpers.ReadInt( temp, 1, out xpForFFAPositions[1] );
					break;
				case CSVRows.XP_FOR_FFA_POSITION_3:
					Helpers.ReadInt( temp, 1, out xpForFFAPositions[2] );
					break;
				case CSVRows.XP_FOR_FFA_POSITION_4:
					Helpers.ReadInt( temp, 1, out xpForFFAPositions[3] );
					break;
				case CSVRows.XP_FOR_FFA_POSITION_5:
					Helpers.ReadInt( temp, 1, out xpForFFAPositions[4] );
					break;
				case CSVRows.XP_FOR_FFA_POSITION_6:
					Helpers.ReadInt( temp, 1, out xpForFFAPositions[5] );
					break;
				case CSVRows.XP_FOR_FFA_POSITION_7:
					Helpers.ReadInt( temp, 1, out xpForFFAPositions[6] );
					break;
				case CSVRows.XP_FOR_FFA_POSITION_8:
					Helpers.ReadInt( temp, 1, out xpForFFAPositions[7] );
					break;
				case CSVRows.XP_FOR_FFA_POSITION_9:
					Helpers.ReadInt( temp, 1, out xpForFFAPositions[8] );
					break;
				case CSVRows.XP_FOR_FFA_POSITION_10:
					Helpers.ReadInt( temp, 1, out xpForFFAPositions[9] );
					break;
				// The gem cases mirror the XP cases, offset by 13 rows.
				case CSVRows.GEMS_FOR_FINISHING_5V5:
					Helpers.ReadInt( temp, 1, out gemsForFinishing5v5 );
					break;
				case CSVRows.GEMS_FOR_WINNING_5V5:
					Helpers.ReadInt( temp, 1, out gemsForWinning5v5 );
					break;
				case CSVRows.GEMS_FOR_FINISHING_FFA:
					Helpers.ReadInt( temp, 1, out gemsForFinishingFFA );
					break;
				case CSVRows.GEMS_FOR_FFA_POSITION_1:
					Helpers.ReadInt( temp, 1, out gemsForFFAPositions[0] );
					break;
				case CSVRows.GEMS_FOR_FFA_POSITION_2:
					Helpers.ReadInt( temp, 1, out gemsForFFAPositions[1] );
					break;
				case CSVRows.GEMS_FOR_FFA_POSITION_3:
					Helpers.ReadInt( temp, 1, out gemsForFFAPositions[2] );
					break;
				case CSVRows.GEMS_FOR_FFA_POSITION_4:
					Helpers.ReadInt( temp, 1, out gemsForFFAPositions[3] );
					break;
				case CSVRows.GEMS_FOR_FFA_POSITION_5:
					Helpers.ReadInt( temp, 1, out gemsForFFAPositions[4] );
					break;
				case CSVRows.GEMS_FOR_FFA_POSITION_6:
					Helpers.ReadInt( temp, 1, out gemsForFFAPositions[5] );
					break;
				case CSVRows.GEMS_FOR_FFA_POSITION_7:
					Helpers.ReadInt( temp, 1, out gemsForFFAPositions[6] );
					break;
				case CSVRows.GEMS_FOR_FFA_POSITION_8:
					Helpers.ReadInt( temp, 1, out gemsForFFAPositions[7] );
					break;
				case CSVRows.GEMS_FOR_FFA_POSITION_9:
					Helpers.ReadInt( temp, 1, out gemsForFFAPositions[8] );
					break;
				case CSVRows.GEMS_FOR_FFA_POSITION_10:
					Helpers.ReadInt( temp, 1, out gemsForFFAPositions[9] );
					break;
				// The coin cases mirror the XP cases, offset by 26 rows.
				case CSVRows.COINS_FOR_FINISHING_5V5:
					Helpers.ReadInt( temp, 1, out coinsForFinishing5v5 );
					break;
				case CSVRows.COINS_FOR_WINNING_5V5:
					Helpers.ReadInt( temp, 1, out coinsForWinning5v5 );
					break;
				case CSVRows.COINS_FOR_FINISHING_FFA:
					Helpers.ReadInt( temp, 1, out coinsForFinishingFFA );
					break;
				case CSVRows.COINS_FOR_FFA_POSITION_1:
					Helpers.ReadInt( temp, 1, out coinsForFFAPositions[0] );
					break;
				case CSVRows.COINS_FOR_FFA_POSITION_2:
					Helpers.ReadInt( temp, 1, out coinsForFFAPositions[1] );
					break;
				case CSVRows.COINS_FOR_FFA_POSITION_3:
					Helpers.ReadInt( temp, 1, out coinsForFFAPositions[2] );
					break;
				case CSVRows.COINS_FOR_FFA_POSITION_4:
					Helpers.ReadInt( temp, 1, out coinsForFFAPositions[3] );
					break;
				case CSVRows.COINS_FOR_FFA_POSITION_5:
					Helpers.ReadInt( temp, 1, out coinsForFFAPositions[4] );
					break;
				case CSVRows.COINS_FOR_FFA_POSITION_6:
					Helpers.ReadInt( temp, 1, out coinsForFFAPositions[5] );
					break;
				case CSVRows.COINS_FOR_FFA_POSITION_7:
					Helpers.ReadInt( temp, 1, out coinsForFFAPositions[6] );
					break;
				case CSVRows.COINS_FOR_FFA_POSITION_8:
					Helpers.ReadInt( temp, 1, out coinsForFFAPositions[7] );
					break;
				case CSVRows.COINS_FOR_FFA_POSITION_9:
					Helpers.ReadInt( temp, 1, out coinsForFFAPositions[8] );
					break;
				case CSVRows.COINS_FOR_FFA_POSITION_10:
					Helpers.ReadInt( temp, 1, out coinsForFFAPositions[9] );
					break;
				}
			}
		}
	}
}
