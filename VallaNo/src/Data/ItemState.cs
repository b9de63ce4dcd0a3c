/*
 * Carries the outcome of an edit on an item: the item, its ModalEditStates value, a success flag
 * and, on failure, the exception's message and full text.
 */
using System;

namespace VallaNo.Data
{
   public class ItemState<T>
   {
      /// <summary>
      /// Defaults to true, so an instance built with a constructor reports success until set
      /// otherwise.
      /// </summary>
      public bool Succeeded { get; set; } = true;

      public ItemState()
      {
      }

      public ItemState(ModalEditStates state, T item)
      {
         State = state;
         Item = item;
      }

      public ModalEditStates State { get; set; }

      public T Item { get; set; }
      public string Error { get; set; }
      public string Exception { get; set; }

      public static ItemState<T> Success(ModalEditStates state, T item) 
      {
         return new ItemState<T>(state, item) { Succeeded = true, Error = string.Empty, Exception = string.Empty };
      }

      public static ItemState<T> FromError(ModalEditStates state, T item, Exception ex) 
      {
         // Error holds only ex.Message, while Exception holds ex.ToString(), which adds the type
         // and stack trace; a null ex throws here.
         return new ItemState<T>(state, item) { Succeeded = false, Error = ex.Message, Exception = ex.ToString() };
      }
   }
}
