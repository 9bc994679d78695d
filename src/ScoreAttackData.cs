using UnityEngine;
using System;
