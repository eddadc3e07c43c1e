<%@ Control Language="C#" %><div class="cart">modern cart</div>
