/*
 * Declares the sub-item pick modes, whether a sub-item is a clip or an item, and an interface that
 * reports a registered base class type.
 */
using System;
using System.Runtime;
using UnityEngine;
using BlockEngine;

public enum AudioPickSubItemMode
{
	Disabled,
	Random,
	RandomNotSameTwice,
	Sequence,
	SequenceWithRandomStart,
	AllSimultaneously,
	TwoSimultaneously,
	StartLoopSequenceWithFirst,
	RandomNotSameTwiceOddsEvens
};


public enum AudioSubItemType
{
	Clip,
	Item
};

public interface IRegisteredComponent
{
	Type GetRegisteredComponentBaseClassType();
}
