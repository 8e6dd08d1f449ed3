/*
 * Keeps the LZW string table used to decode GIF image data, mapping each code to the run of colour
 * indices it stands for. getValue is fed one code at a time. It adds a new entry for each code
 * after the first since a reset, and returns the indices to emit, or null for control codes.
 * GetLastKey lets the reader widen its code size, and HasDataEnded tells it to stop.
 */
using System;
using System.Collections.Generic;

public class CodeTable
{
	public CodeTable(int lzwMinValue)
	{
		this.mLzwMinValue = lzwMinValue;
		this.initializeTable();
	}

	/// <summary>
	/// Single-index entries fill keys 0 to 2^min - 1, and the next two keys are the clear and end
	/// codes; e.g. min 2 gives entries 0-3, clear 4, end 5, and the first added key is 6.
	/// </summary>
	private void initializeTable()
	{
		this.mCodeTableBase = new Dictionary<int, int[]>();
		for (int i = 0; i < 1 << this.mLzwMinValue; i++)
		{
			int[] value = new int[]
			{
				i
			};
			this.mCodeTableBase.Add(i, value);
		}
		this.mClearCodePos = 1 << this.mLzwMinValue;
		this.mEndOfInfoCodePos = (1 << this.mLzwMinValue) + 1;
		this.mCodeTableBase.Add(this.mClearCodePos, null);
		this.mCodeTableBase.Add(this.mEndOfInfoCodePos, null);
		this.mLastKey = this.mEndOfInfoCodePos;
		this.mLastVal = null;
	}

	public int[] getValue(int key)
	{
		if (key == this.mClearCodePos)
		{
			this.initializeTable();
			return null;
		}
		if (key == this.mEndOfInfoCodePos)
		{
			this.mDataEnded = true;
			return null;
		}
		// The first code after a reset adds nothing and only seeds mLastVal.
		if (this.mLastVal == null)
		{
			if (!this.mCodeTableBase.ContainsKey(key))
			{
				return null;
			}
			this.mLastVal = this.mCodeTableBase[key];
		}
		else if (this.mCodeTableBase.ContainsKey(key))
		{
			int[] current = this.mCodeTableBase[key];
			// Keys stop at 4095, the 12-bit limit; after that, codes are still decoded but no
			// entries are added.
			if (this.mLastKey < 4095)
			{
				int[] entry = new int[this.mLastVal.Length + 1];
				this.mLastVal.CopyTo(entry, 0);
				entry[this.mLastVal.Length] = current[0];
				this.mCodeTableBase.Add(++this.mLastKey, entry);
			}
			this.mLastVal = current;
		}
		else
		{
			// A code not yet in the table must be the one about to be added: the previous string
			// plus its own first index.
			int[] entry = new int[this.mLastVal.Length + 1];
			this.mLastVal.CopyTo(entry, 0);
			entry[this.mLastVal.Length] = entry[0];
			if (this.mLastKey < 4095)
			{
				this.mCodeTableBase.Add(++this.mLastKey, entry);
			}
			this.mLastVal = entry;
		}
		return this.mLastVal;
	}

	public bool HasDataEnded()
	{
		return this.mDataEnded;
	}

	public int GetLastKey()
	{
		return this.mLastKey;
	}

	private Dictionary<int, int[]> mCodeTableBase;

	private int mLzwMinValue;

	private int mClearCodePos;

	private int mEndOfInfoCodePos;

	private int[] mLastVal;

	private bool mDataEnded;

	private int mLastKey;
}
