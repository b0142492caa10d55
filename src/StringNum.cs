/*
 * Splits a string into alternating non-digit and digit runs so values sort naturally, with digit
 * runs compared as integers. Text runs come first, so a leading digit gives an empty first text
 * run and numbers never outnumber text runs. CompareTo pairs text run i with number run i and
 * stops at the first difference.
 */
using System;
using System.Collections.Generic;

namespace DorneNor.Shared
{
    public class StringNum: IComparable<StringNum>
    {

        List<string> _strings;
        List<int> _numbers;

        public StringNum(string value)
        {
            _strings = new List<string>();
            _numbers = new List<int>();

           int current = 0;
           bool isNumber = false;

            while (current < value.Length) {
                
                int length = 0;

                // Extends the run while characters match the current kind; for example "ab12c"
                // gives text "ab", number 12, then text "c".
                while ((current + length) < value.Length && char.IsDigit(value[current + length]) == isNumber) {
                    length++;
                }

                if (isNumber) {
                    // A digit run too large for an int makes Parse throw OverflowException.
                    _numbers.Add(Int32.Parse(value.Substring(current, length)));
                }
                else {
                    _strings.Add(value.Substring(current, length));
                }

                current += length;
                isNumber = !isNumber;
            }
        }

        public int CompareTo(StringNum other)
        {

            int i = 0;

            for (; i < _strings.Count && i < other._strings.Count; i++)
            {

                int value = _strings[i].CompareTo(other._strings[i]);

                if (value != 0)
                    return value;

                // When one side runs out of numbers first it sorts lower, so "a" precedes "a1";
                // "file2" precedes "file10" because 2 < 10.
                if (i < _numbers.Count && i < other._numbers.Count)
                {
                    value = _numbers[i].CompareTo(other._numbers[i]);
                    if (value != 0)
                        return value;
                }
                else if (i == _numbers.Count && i == other._numbers.Count)
                {
                    return 0;
                }
                else if (i != _numbers.Count)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }

            if (i == _strings.Count && i == other._strings.Count)
            {
                return 0;
            }
            else if (i != _strings.Count)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
    }
}
