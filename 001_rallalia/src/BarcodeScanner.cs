using System;
using System.Collections;

public class BarcodeScanner:IDisposable
{
    public event BarcodeScannedEventHandler BarcodeScanned;
    

   
   public delegate void BarcodeScannedEventHandler( object sender, barcodeScannedArgs e);

    /// <summary>
    /// Uses a new object as sender, not this scanner, so handlers cannot identify the source from
    /// it. Nothing is raised when no handler is attached.
    /// </summary>
    public void BarcodeScannedFire( ArrayList barcodeArr)
    {
        if (BarcodeScanned != null)
            BarcodeScanned(new object(), new barcodeScannedArgs(barcodeArr));
        
    }



    public class barcodeScannedArgs : EventArgs
    {
        private ArrayList barcodeArr = new ArrayList();
        public barcodeScannedArgs(ArrayList barcodeArr)
        {
            this.barcodeArr = barcodeArr;
        }
        public string barcode
        {
            get
            {
                // Joins the collected pieces with no separator, so "12" and "34" give "1234".
                // ToArray(typeof(string)) throws if any element is not a string.
                return string.Join("", barcodeArr.ToArray(typeof(string)) as string[]);
            }
        }

    }


    /// <summary>
    /// <para>
    /// Free the instance variables of this object.
    /// </para>
    /// </summary>
    public void Dispose()
    {
        // Clear all property values that maybe have been set
        // when the component was created.
        this.Dispose(true);

        // Take yourself off of the finalization queue
        // to prevent finalization code for this object
        // from executing a second time.
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose( bool disposing)
    {
    }
}
