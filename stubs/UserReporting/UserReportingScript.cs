// Stand-in for Unity User Reporting's sample script (global UserReportingScript): a component with no behaviour; nothing of it is called.
using UnityEngine;

public class UserReportingScript : MonoBehaviour
{
}
