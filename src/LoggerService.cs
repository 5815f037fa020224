/*
 * Plain class with no members.
 */
using UnityEngine;

public class LoggerService
{
}
