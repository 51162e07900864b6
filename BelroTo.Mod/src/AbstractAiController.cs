/*
 * Declares an abstract base for AI controllers, each advanced through Update with a time value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BelroTo.Mod
{
    abstract class AbstractAiController
    {
        public abstract void Update(float time);
    }
}
