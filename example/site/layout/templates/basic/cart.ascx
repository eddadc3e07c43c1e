<%@ Control Language="C#" %><div class="cart">basic cart</div>
