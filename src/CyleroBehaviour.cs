/*
 * Declares an empty MonoBehaviour that adds no fields or methods.
 */
using Core;
using Data.Classes;
using UnityEngine;
using System.Security.Cryptography;

public class CyleroBehaviour : MonoBehaviour {

}//class
