/*
 * Tests one Animator parameter against a stored value. IsMet reads the parameter named
 * parameterName using the getter that matches type, then applies comparisonOperator to it. Bool
 * parameters accept only the two equality operators, ints compare exactly, and floats use
 * approximate equality but plain ordering. MontageData joins a list of these with a logical AND.
 */
using System;
using UnityEngine;

namespace Animation
{
    [Serializable]
    public class AnimationCondition
    {
        public enum ParameterType
        {
            Bool,
            Int,
            Float,
        }

        public enum Operator
        {
            Equal,
            NotEqual,
            Greater,
            Less,
        }

        /// <summary>
        /// Looked up by name on the Animator on every call; only the value field that matches type
        /// is read, and the other two are ignored.
        /// </summary>
        public string parameterName;
        public ParameterType type;
        public Operator comparisonOperator;
        public bool boolValue;
        public int intValue;
        public float floatValue;

        public bool IsMet(Animator animator)
        {
            switch (type)
            {
                case ParameterType.Bool:
                    var boolValueAtAnimatorParameter = animator.GetBool(parameterName);
                    // A Bool condition set to Greater or Less throws when evaluated, while the Int
                    // and Float branches return false for an operator they don't handle.
                    return comparisonOperator switch
                    {
                        Operator.Equal => boolValueAtAnimatorParameter == boolValue,
                        Operator.NotEqual => boolValueAtAnimatorParameter != boolValue,
                        _ => throw new Exception("Invalid operator for Bool"),
                    };

                case ParameterType.Int:
                    var intValueAtAnimatorParameter = animator.GetInteger(parameterName);
                    return comparisonOperator switch
                    {
                        Operator.Equal => intValueAtAnimatorParameter == intValue,
                        Operator.NotEqual => intValueAtAnimatorParameter != intValue,
                        Operator.Greater => intValueAtAnimatorParameter > intValue,
                        Operator.Less => intValueAtAnimatorParameter < intValue,
                        _ => false,
                    };

                case ParameterType.Float:
                    var floatValueAtAnimatorParameter = animator.GetFloat(parameterName);
                    // Equality goes through Mathf.Approximately, so tiny float drift such as
                    // 0.9999999 against 1 still counts as equal; Greater and Less have no
                    // tolerance.
                    return comparisonOperator switch
                    {
                        Operator.Equal => Mathf.Approximately(floatValueAtAnimatorParameter, floatValue),
                        Operator.NotEqual => !Mathf.Approximately(floatValueAtAnimatorParameter, floatValue),
                        Operator.Greater => floatValueAtAnimatorParameter > floatValue,
                        Operator.Less => floatValueAtAnimatorParameter < floatValue,
                        _ => false,
                    };

                default:
                    return false;
            }
        }
    }

}
