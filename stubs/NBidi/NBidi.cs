// Stands in for the NBidi library (Unicode bidirectional algorithm for .NET): LogicalToVisual puts
// right-to-left text (Hebrew and Arabic letters) into display order with a small subset of the Unicode
// bidi rules: paragraph direction from the first strong letter (P2, P3), numbers after a left-to-right
// letter count as left-to-right (W7), neutrals between two letters of one direction take it, others
// the paragraph's (N1, N2), levels (I1, I2), mirrored brackets (L4) and reversal of runs (L2).
// Each line is a paragraph.
namespace NBidi
{
    public class NBidi
    {
        public static string LogicalToVisual(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            string[] lines = input.Split('\n');
            for (int i = 0; i < lines.Length; i++)
                lines[i] = Paragraph(lines[i]);
            return string.Join("\n", lines);
        }

        // 'R' right-to-left letter, 'L' other letter, 'E' digit, 'N' neutral.
        private static char Classify(char c)
        {
            if (char.IsDigit(c))
                return 'E';
            if ((c >= '\u0590' && c <= '\u08FF') || (c >= '\uFB1D' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF'))
                return 'R';
            return char.IsLetter(c) ? 'L' : 'N';
        }

        private static string Paragraph(string text)
        {
            int n = text.Length;
            var types = new char[n];
            for (int i = 0; i < n; i++)
                types[i] = Classify(text[i]);

            char direction = 'L';
            foreach (char type in types)
            {
                if (type == 'L' || type == 'R')
                {
                    direction = type;
                    break;
                }
            }

            char lastStrong = direction;
            for (int i = 0; i < n; i++)
            {
                if (types[i] == 'L' || types[i] == 'R')
                    lastStrong = types[i];
                else if (types[i] == 'E' && lastStrong == 'L')
                    types[i] = 'L';
            }

            for (int i = 0; i < n;)
            {
                if (types[i] != 'N')
                {
                    i++;
                    continue;
                }
                int end = i;
                while (end < n && types[end] == 'N')
                    end++;
                char before = i == 0 ? direction : (types[i - 1] == 'L' ? 'L' : 'R');
                char after = end == n ? direction : (types[end] == 'L' ? 'L' : 'R');
                char resolved = before == after ? before : direction;
                for (; i < end; i++)
                    types[i] = resolved;
            }

            var levels = new int[n];
            int maxLevel = 0;
            for (int i = 0; i < n; i++)
            {
                if (direction == 'L')
                    levels[i] = types[i] == 'R' ? 1 : types[i] == 'E' ? 2 : 0;
                else
                    levels[i] = types[i] == 'R' ? 1 : 2;
                if (levels[i] > maxLevel)
                    maxLevel = levels[i];
            }

            char[] chars = text.ToCharArray();
            for (int i = 0; i < n; i++)
            {
                if (levels[i] % 2 == 1)
                    chars[i] = Mirror(chars[i]);
            }

            for (int level = maxLevel; level >= 1; level--)
            {
                for (int i = 0; i < n;)
                {
                    if (levels[i] < level)
                    {
                        i++;
                        continue;
                    }
                    int end = i;
                    while (end < n && levels[end] >= level)
                        end++;
                    System.Array.Reverse(chars, i, end - i);
                    System.Array.Reverse(levels, i, end - i);
                    i = end;
                }
            }

            return new string(chars);
        }

        private static char Mirror(char c)
        {
            const string pairs = "()[]{}<>«»";
            int index = pairs.IndexOf(c);
            return index < 0 ? c : pairs[index ^ 1];
        }
    }
}
