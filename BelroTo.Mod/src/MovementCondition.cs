/*
 * Parses a text condition such as "!onGround && speed > 0.5" into a list of entries and tests them
 * against an agent's movement state. FromString splits the text into clauses on "&&". The first
 * token of each clause picks one entry subclass, and a leading '!' becomes that entry's Negation.
 * IsTrue then requires every entry, after its negation is applied, to hold for the given agent,
 * speed, turn angle, movement direction and current MovementAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class MovementCondition
    {
        /// <summary>
        /// All entries must hold. FromString always fills this list; an instance built directly
        /// leaves it null, and IsTrue would then throw.
        /// </summary>
        public List<AbstractMovementConditionEntry> Entries;

        public abstract class AbstractMovementConditionEntry
        {
            /// <summary>
            /// Inverts this entry's result inside MovementCondition.IsTrue.
            /// </summary>
            public bool Negation;

            public abstract bool IsTrue(Agent agent, float speed, float turnAngle, float movementDir,
                MovementAction currentAction);
        }

        /// <summary>
        /// !Negation ^ result is true exactly when the entry's effective value (result XOR
        /// Negation) is false, so the loop stops at the first failing entry. Example: Negation true
        /// with result true gives false ^ true = true, so the whole condition is false. An empty
        /// Entries list returns true.
        /// </summary>
        public bool IsTrue(Agent agent, float speed, float turnAngle, float movementDir, MovementAction currentAction)
        {
            for (int i = 0; i < Entries.Count; i++)
            {
                if (!Entries[i].Negation ^
                    Entries[i].IsTrue(agent, speed, turnAngle, movementDir, currentAction))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares the speed argument to a fixed value. Equal uses exact float equality, and any
        /// operator value other than the five handled throws ArgumentOutOfRangeException.
        /// </summary>
        private class AgentSpeedMovementCondition : AbstractMovementConditionEntry
        {
            private CompareOperator _operator;
            private float _value;

            public AgentSpeedMovementCondition(CompareOperator compareOperator, float value)
            {
                _operator = compareOperator;
                _value = value;
            }

            public override bool IsTrue(Agent agent, float speed, float turnAngle, float movementDir, MovementAction currentAction)
            {
                switch (_operator)
                {
                    case CompareOperator.Equal:
                        return speed == _value;
                    case CompareOperator.Higher:
                        return speed > _value;
                    case CompareOperator.Lower:
                        return speed < _value;
                    case CompareOperator.HigherOrEqual:
                        return speed >= _value;
                    case CompareOperator.LowerOrEqual:
                        return speed <= _value;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Range test on movementDir, delegated to CombatHelper.BetweenAngles with the parsed
        /// minimum and maximum.
        /// </summary>
        private class AgentMovementDirBetweenAnglesCondition : AbstractMovementConditionEntry
        {
            private float _minValue;
            private float _maxValue;

            public AgentMovementDirBetweenAnglesCondition(float minValue, float maxValue)
            {
                _minValue = minValue;
                _maxValue = maxValue;
            }

            public override bool IsTrue(Agent agent, float speed, float turnAngle, float movementDir, MovementAction currentAction)
            {
                return CombatHelper.BetweenAngles(movementDir, _minValue, _maxValue);
            }
        }

        /// <summary>
        /// Same comparison rules as the speed entry, applied to turnAngle.
        /// </summary>
        private class TurnAngleCondition : AbstractMovementConditionEntry
        {
            private CompareOperator _operator;
            private float _value;

            public TurnAngleCondition(CompareOperator compareOperator, float value)
            {
                _operator = compareOperator;
                _value = value;
            }


            public override bool IsTrue(Agent agent, float speed, float turnAngle, float movementDir, MovementAction currentAction)
            {
                switch (_operator)
                {
                    case CompareOperator.Equal:
                        return turnAngle == _value;
                    case CompareOperator.Higher:
                        return turnAngle > _value;
                    case CompareOperator.Lower:
                        return turnAngle < _value;
                    case CompareOperator.HigherOrEqual:
                        return turnAngle >= _value;
                    case CompareOperator.LowerOrEqual:
                        return turnAngle <= _value;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }


        /// <summary>
        /// With hasState true, the current action must be one of the listed states; with false, it
        /// must be none of them.
        /// </summary>
        private class CurrentStateCondition : AbstractMovementConditionEntry
        {
            private bool _hasState;
            private MovementAction[] _states;

            public CurrentStateCondition(MovementAction[] states, bool hasState)
            {
                _states = states;
                _hasState = hasState;
            }

            public override bool IsTrue(Agent agent, float speed, float turnAngle, float movementDir, MovementAction currentAction)
            {
                return _hasState == _states.Contains(currentAction);
            }
        }

        /// <summary>
        /// With hasFlag true, every bit of the flag must be set in the agent's
        /// HumanAgentData.ControlFlags. With false, at least one of its bits must be clear. A flag
        /// value that combines several bits therefore matches only when all of them are set.
        /// </summary>
        private class InputFlagCondition : AbstractMovementConditionEntry
        {
            private AgentControlFlags _flag;
            private bool _hasFlag;

            public InputFlagCondition(AgentControlFlags flag, bool hasFlag)
            {
                _flag = flag;
                _hasFlag = hasFlag;
            }
            

            public override bool IsTrue(Agent agent, float speed, float turnAngle, float movementDir, MovementAction currentAction)
            {
                return _hasFlag == ((agent.Get<HumanAgentData>().ControlFlags & _flag) == _flag);
            }
        }

        /// <summary>
        /// Holds when agent.IsOnGround is true. It ignores the other arguments, and its clause
        /// takes no further tokens.
        /// </summary>
        private class OnGroundCondition : AbstractMovementConditionEntry
        {
            public override bool IsTrue(Agent agent, float speed, float turnAngle, float movementDir, MovementAction currentAction)
            {
                return agent.IsOnGround;
            }
        }

        private class VelocityZCondition : FloatComparingCondition
        {
            public VelocityZCondition(CompareOperator @operator, float value) : base(@operator, value)
            {
            }

            protected override float GetValueToComare(Agent agent, float speed, float turnAngle, float movementDir,
                MovementAction currentAction)
            {
                // Vertical component of the agent's velocity.
                return agent.Velocity.Z;
            }
        }

        private class HeightCondition : FloatComparingCondition
        {
            public HeightCondition(CompareOperator @operator, float value) : base(@operator, value)
            {
            }

            protected override float GetValueToComare(Agent agent, float speed, float turnAngle, float movementDir,
                MovementAction currentAction)
            {
                return Helper.GetHeight(agent.Position.Translation, 100f);
            }
        }

        /// <summary>
        /// Base for conditions that compare one float read from the agent against a fixed value.
        /// Subclasses supply GetValueToComare, and IsTrue applies the operator with the same
        /// exact-equality and ArgumentOutOfRangeException rules as the speed entry.
        /// </summary>
        private abstract class FloatComparingCondition : AbstractMovementConditionEntry
        {
            private CompareOperator _operator;
            private float _value;

            protected FloatComparingCondition(CompareOperator @operator, float value)
            {
                _operator = @operator;
                _value = value;
            }

            protected abstract float GetValueToComare(Agent agent, float speed, float turnAngle, float movementDir,
                MovementAction currentAction);

            public override bool IsTrue(Agent agent, float speed, float turnAngle, float movementDir,
                MovementAction currentAction)
            {
                float valueToComare = GetValueToComare(agent, speed, turnAngle, movementDir, currentAction);

                switch (_operator)
                {
                    case CompareOperator.Equal:
                        return valueToComare == _value;
                    case CompareOperator.Higher:
                        return valueToComare > _value;
                    case CompareOperator.Lower:
                        return valueToComare < _value;
                    case CompareOperator.HigherOrEqual:
                        return valueToComare >= _value;
                    case CompareOperator.LowerOrEqual:
                        return valueToComare <= _value;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Clause grammar by first token: speed, turnAngle, velocityZ and height take an operator
        /// and a number. direction takes two numbers. currentState takes a bool followed by
        /// MovementAction names, and hasInput takes a bool followed by one AgentControlFlags name.
        /// onGround takes nothing. An empty string produces no entries, which gives a condition
        /// that is always true.
        /// </summary>
        public static MovementCondition FromString(string condition)
        {
            var movementCondition = new MovementCondition();
            movementCondition.Entries = new List<AbstractMovementConditionEntry>();
            // Empty pieces, as from a leading or doubled "&&", are dropped. A clause made only of
            // spaces is kept, though, and reading its first token then throws
            // IndexOutOfRangeException.
            var splittedByAnd = condition.Split(new string[] {"&&"}, StringSplitOptions.RemoveEmptyEntries);
            foreach (var s in splittedByAnd)
            {
                var splittedString = s.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
                bool negation = false;
                // The '!' must touch the name: "!onGround" negates, while "! onGround" leaves an
                // empty first token that falls to the default case and throws.
                if (splittedString[0][0] == '!')
                {
                    splittedString[0] = splittedString[0].Substring(1);
                    negation = true;
                }

                switch (splittedString[0])
                {
                    case "speed":
                        // Expects three tokens: name, operator, value. Values are parsed with
                        // the invariant culture, so '.' is always the decimal separator.
                        movementCondition.Entries.Add(new AgentSpeedMovementCondition(OperatorFromString(splittedString[1]), float.Parse(splittedString[2], CultureInfo.InvariantCulture)));
                        break;
                    case "direction":
                        // direction takes no operator; tokens 1 and 2 are the minimum and maximum
                        // angles.
                        movementCondition.Entries.Add(new AgentMovementDirBetweenAnglesCondition(float.Parse(splittedString[1], CultureInfo.InvariantCulture), float.Parse(splittedString[2], CultureInfo.InvariantCulture)));
                        break;
                    case "turnAngle":
                        movementCondition.Entries.Add(new TurnAngleCondition(OperatorFromString(splittedString[1]), float.Parse(splittedString[2], CultureInfo.InvariantCulture)));
                        break;
                    case "currentState":
                        // SkipWhile with the index drops the name and the bool, so every later
                        // token becomes a state. Enum.Parse here is case-sensitive and throws on
                        // an unknown name.
                        var states = splittedString.SkipWhile((state, i) => i < 2).Select(state => (MovementAction) Enum.Parse(typeof (MovementAction), state)).ToArray();
                        movementCondition.Entries.Add(new CurrentStateCondition(states, bool.Parse(splittedString[1])));
                        break;
                    case "hasInput":
                        // Token 1 is the bool and token 2 the flag name, the reverse of the
                        // constructor's argument order.
                        movementCondition.Entries.Add(new InputFlagCondition((AgentControlFlags) Enum.Parse(typeof (AgentControlFlags), splittedString[2]), bool.Parse(splittedString[1])));
                        break;
                    case "onGround":
                        movementCondition.Entries.Add(new OnGroundCondition());
                        break;
                    case "velocityZ":
                        movementCondition.Entries.Add(new VelocityZCondition(OperatorFromString(splittedString[1]), float.Parse(splittedString[2], CultureInfo.InvariantCulture)));
                        break;
                    case "height":
                        movementCondition.Entries.Add(new HeightCondition(OperatorFromString(splittedString[1]), float.Parse(splittedString[2], CultureInfo.InvariantCulture)));
                        break;
                    default:
                        // An unknown name throws, so one bad clause rejects the whole string.
                        throw new Exception("Wrong condition: " + s);
                }
                // Negation is set on the entry just added, which relies on each case adding
                // exactly one entry.
                movementCondition.Entries.Last().Negation = negation;
            }

            return movementCondition;
        }

        /// <summary>
        /// Only these five spellings are accepted; "!=" or "=" throws.
        /// </summary>
        private static CompareOperator OperatorFromString(string s)
        {
            switch (s)
            {
                case "==":
                    return CompareOperator.Equal;
                case ">":
                    return CompareOperator.Higher;
                case ">=":
                    return CompareOperator.HigherOrEqual;
                case "<":
                    return CompareOperator.Lower;
                case "<=":
                    return CompareOperator.LowerOrEqual;
                default:
                    throw new Exception("Can't parse compare operator: " + s);
            }
        }
    }
}
