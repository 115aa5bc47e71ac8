/*
 * Produces spreadsheet-style column letters: starting from "A", each Increment advances the value
 * like a base-26 odometer and Reset returns it to "A".
 */
using System.Linq;

namespace Veldalin.Imports.Utilities
{
    public class CharacterCounter
    {
        public string CurrentCounter { get; private set; } = "A";

        public CharacterCounter() { }

        public void Reset()
        {
            CurrentCounter = "A";
        }

        public string Increment()
        {
            CurrentCounter = _GetIncrement();
            return CurrentCounter;
        }

        /// <summary>
        /// Walks from the last letter leftward; a letter pushed past 'Z' becomes '[' and wraps to
        /// 'A' with a carry, and a carry past the front adds another 'A'. "AZ" gives "BA" and "ZZ"
        /// gives "AAA".
        /// </summary>
        private string _GetIncrement()
        {
            var parsed = CurrentCounter.ToList();

            var incrementFlag = false;

            for (var i = parsed.Count - 1; i >= 0; i--)
            {
                parsed[i]++;
                if (parsed[i] == '[')
                {
                    parsed[i] = 'A';
                }
                else
                {
                    incrementFlag = true;
                    break;
                }
            }

            if (!incrementFlag)
            {
                parsed.Add('A');
            }

            CurrentCounter = new string(parsed.ToArray());

            return CurrentCounter;
        }

        public override string ToString()
        {
            return CurrentCounter;
        }
    }
}
