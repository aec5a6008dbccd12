using UnityEngine;

namespace ZendaRa {

//! Empty behaviour script, also known as a nop (No Operation) behaviour script. 
/*!
	<p>
	This script's job is to serve in as a placeholder,
	whenever a behaviour is needed as a place to store information (temporary transform location, etc.),
	but not functional behaviour is required.
	</p>
*/
[AddComponentMenu("")]
public class EmptyBehaviour : MonoBehaviour 
{
}
}
