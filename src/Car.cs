/*
 * Holds a vehicle registration number and a note, which defaults to empty when the caller omits
 * it.
 */
namespace DorneNor.Shared
{
  public class  Car
  {
    public string regNbr { get;  set; }
    public string regNote{ get;  set; }

    public Car(string regNbr, string regNote=""){
        this.regNbr = regNbr;
      this.regNote = regNote;
    }
  }
}
