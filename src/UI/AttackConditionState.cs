/*
 * Wraps an EnemyAttackCondition with per-use progress: two float counters and a ready flag that
 * Reset clears, plus an action count that only SetCondition zeroes. Type, ParamA and ParamB read
 * straight through to the condition, so they need one assigned.
 */
using System;
using UnityEngine;

namespace UI
{
    public class AttackConditionState
    {
        public EnemyAttackCondition Condition;
        public float ParamCountA;
        public float ParamCountB;
        public bool IsConditionReady;

        public int ActionCount;

        public void SetCondition(EnemyAttackCondition con)
        {
            Condition = con;
            Reset();
            ActionCount = 0;
        }

        public EEnemyConditionType Type { get { return Condition.ConditionType; } }
        public float ParamA { get { return Condition.fConditionParamA; } }
        public float ParamB { get { return Condition.fConditionParamB; } }

        public void Reset()
        {
            IsConditionReady = false;
            ParamCountA = 0.0f;
            ParamCountB = 0.0f;
        }

        /// <summary>
        /// Reached whenever no condition is set; otherwise, with a limit of 3, it is reached once
        /// ActionCount hits 3.
        /// </summary>
        public bool IsLimitReached { get { return !IsValid || ActionCount >= Condition.ActionLimit; } }
        public bool IsValid { get { return Condition != null; } }
    }
}
