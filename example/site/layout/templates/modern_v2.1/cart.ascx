<%@ Control Language="C#" %><div class="cart">modern cart 2.1</div>
