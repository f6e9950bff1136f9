using System.Runtime.CompilerServices;

// MelriTro.WF renders forms with the form control classes built here (FormCustomControl,
// FormControl_Attachment, ... are internal).
[assembly: InternalsVisibleTo("MelriTro.WF")]
