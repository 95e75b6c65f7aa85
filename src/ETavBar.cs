/*
 * A tavern table subtype that adds no members of its own.
 */
using UnityEngine;
using Debug = Debug2;

public class ETavBar : ETavTable
{
}
