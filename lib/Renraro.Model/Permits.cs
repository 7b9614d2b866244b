/*
 * Access rights as bit flags; Read | Write combines to 3.
 */
using System;

namespace Renraro.Model
{
    [Flags]
    public enum Permits
    {
        Read = 1,
        Write = 2,
    }
}
