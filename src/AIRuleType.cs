/*
 * Lists the AI rule kinds: timer, player range, attack, explode and random.
 */
using System;
using ZalsaLix;

public enum AIRuleType
{
	Timer,
	PlayerRange,
	Attack,
	Explode,
	Random
}
